/*
 * Declares an empty Photon.PunBehaviour subclass with no members.
 */
using UnityEngine;

public class TestCon : Photon.PunBehaviour
{

}
