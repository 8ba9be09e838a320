using UnityEngine;

namespace Host
{
    /// <summary>
    /// The scenes as the Unity scene files would hold them: the Menu scene and the level scenes.
    /// </summary>
    public static partial class Scenes
    {
        public static void Register()
        {
            Layers();
            EngineLoop.RegisterScene("Menu", _ => BuildMenu());
            EngineLoop.RegisterScene("System", _ => BuildSystem());
            EngineLoop.RegisterScene("test", _ => BuildTestScene());
            foreach (Database.LevelData level in Database.LevelsData)
            {
                EngineLoop.RegisterScene(level.sceneName, _ => BuildLevel(level));
            }
        }

        /// <summary>The project's user layers (its tag and layer settings).</summary>
        static void Layers()
        {
            string[] names = { "Ball", "BallNotTriggerable", "Trigger", "PrevPosition", "PrisonTrap", "Collider", "Aim", "RepulseWall", "CamObstacle" };
            for (int i = 0; i < names.Length; i++)
            {
                LayerMask.Define(8 + i, names[i]);
            }
        }

        static void BuildMenu()
        {
            BuildManagers();
            BuildMenuWorld();
            BuildUi();
        }
    }
}
