/*
 * Holds a serialized list of level entries, each with only a name, and two string constants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class LevelInfo
{
	public string name;
}

public class SceneNamesContainer : MonoBehaviour
{
	[SerializeField]
	public List<LevelInfo> runtimeLevelsInfo;

	private const string SCENE_EXTENSION = ".unity";
	public const string sourceStr = "_Source";
}
