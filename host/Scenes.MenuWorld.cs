/*
 * Builds the Menu scene's world under one MenuWorld object. Path turns a list of points into a
 * BezierCurve with smooth handles and a "Look" child per point, aimed at a target. BuildMenuWorld
 * uses it for the camera's menu and workshop paths and for the ball's path. It then adds fixed
 * camera positions, the ball's shadow, particles, the skybox and looping music.
 */
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>A Bezier path through the points, each with handles along the path and a child that looks at the
        /// target (the look direction the menu camera follows).</summary>
        public static BezierCurve Path(string name, Transform parent, Vector3 lookAt, params Vector3[] points)
        {
            BezierCurve curve = Kit.Obj(name, parent).AddComponent<BezierCurve>();
            for (int i = 0; i < points.Length; i++)
            {
                BezierPoint point = Kit.Obj("Point" + i, curve.transform).AddComponent<BezierPoint>();
                point.transform.position = points[i];
                // Each handle is a quarter of the span from the previous point to the next, with
                // the index clamped at both ends. For MenuPath's points, point 0 gets (0.5, 0.125,
                // 0.25). Point 1 gets zero handles, because the first and last points coincide.
                Vector3 along = (points[Mathf.Min(i + 1, points.Length - 1)] - points[Mathf.Max(i - 1, 0)]) / 4f;
                // Opposite handles give the curve one direction on both sides of the point.
                point.handle1 = -along;
                point.handle2 = along;
                // This runs after the point is positioned, since LookAt aims from the child's
                // current world position.
                Kit.Obj("Look", point.transform).transform.LookAt(lookAt);
            }
            return curve;
        }

        /// <summary>The Menu scene's world: the menu camera and its paths, the menu ball, the skybox and the music.</summary>
        static void BuildMenuWorld()
        {
            GameObject world = Kit.Obj("MenuWorld");
            GameObject camGo = Kit.Obj("MenuCamera", world.transform);
            // The MainCamera tag is what Camera.main looks up.
            camGo.tag = "MainCamera";
            camGo.AddComponent<Camera>();
            camGo.AddComponent<AudioListener>();
            camGo.AddComponent<AudioSource>();
            GameObject camPosMenu = Kit.Obj("CamPosMenu", world.transform);
            camPosMenu.transform.position = new Vector3(0f, 2f, -6f);
            GameObject camPosSkin = Kit.Obj("CamPosSkin", world.transform);
            camPosSkin.transform.position = new Vector3(0f, 1f, -3f);
            GameObject camPosTrail = Kit.Obj("CamPosTrail", world.transform);
            camPosTrail.transform.position = new Vector3(2f, 1f, -3f);
            MenuCamera menuCamera = camGo.AddComponent<MenuCamera>();
            Kit.Set(menuCamera, "camPosMenu", camPosMenu);
            Kit.Set(menuCamera, "camPosSkin", camPosSkin);
            Kit.Set(menuCamera, "camPosTrail", camPosTrail);
            // Each path starts and ends at its camera position: MenuPath at CamPosMenu (0, 2, -6),
            // and WorkshopPath at CamPosSkin (0, 1, -3). The points of both look at the origin.
            Kit.Set(menuCamera, "menuPath", Path("MenuPath", world.transform, Vector3.zero, new Vector3(0f, 2f, -6f), new Vector3(2f, 2.5f, -5f), new Vector3(0f, 2f, -6f)));
            Kit.Set(menuCamera, "workshopPath", Path("WorkshopPath", world.transform, Vector3.zero, new Vector3(0f, 1f, -3f), new Vector3(0.5f, 1.2f, -3f), new Vector3(0f, 1f, -3f)));
            Kit.Set(menuCamera, "pathSpeed", 0.05f);
            Kit.Set(menuCamera, "nextPosMoveSpeed", 0.7f);

            GameObject ball = Kit.Obj("MenuBall", world.transform);
            MenuBallMovement movement = ball.AddComponent<MenuBallMovement>();
            // The ball's path runs at height 0.5 from x = -2 to x = 2, passing through (0, 0.5,
            // 1), with its points aimed at (0, 0, 1).
            Kit.Set(movement, "moveCurve", Path("MenuBallPath", world.transform, Vector3.forward, new Vector3(-2f, 0.5f, 0f), new Vector3(0f, 0.5f, 1f), new Vector3(2f, 0.5f, 0f)));
            MenuBallSkinner skinner = ball.AddComponent<MenuBallSkinner>();
            // The shadow under the ball follows it without its roll.
            GameObject shadow = Kit.Obj("MenuBallShadow", ball.transform);
            shadow.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            shadow.AddComponent<MeshRenderer>().sharedMaterial = Kit.Material("Shadow");
            shadow.AddComponent<MenuBallShadow>();
            Kit.Set(skinner, "ballPrefab", Scenes.LevelBall);
            Kit.Set(skinner, "shadowGO", shadow);

            Kit.Obj("MenuParticles", world.transform).AddComponent<ParticleSystemHelper>();

            RenderSettings.skybox = Kit.Material("NatureDaySkybox");
            Kit.Obj("Skybox", world.transform).AddComponent<SkyboxRotate>();

            GameObject music = Kit.Obj("Music", world.transform);
            music.tag = "Music";
            AudioSource musicSource = music.AddComponent<AudioSource>();
            musicSource.clip = Kit.Clip("menuMusic", 90f);
            musicSource.loop = true;
            music.AddComponent<MusicController>();
        }
    }
}
