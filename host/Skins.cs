using UnityEngine;

namespace Host
{
    /// <summary>
    /// The skin prefabs that the game spawns by name (drones, trails, effects, shadow, the ball's sound), with blank
    /// placeholder art, registered in Resources as their prefabs are.
    /// </summary>
    public static class Skins
    {
        public static GameObject Drone(string name) => Prefabs.Get(name, false, go =>
        {
            go.AddComponent<PhotonView>();
            go.AddComponent<PhotonTransformView>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Kit.Material(name);
            go.AddComponent<SoundPack>().collisionClips.Add(new AudioClipVolume { clip = Kit.Clip(name + "Hit"), volume = 0.8f });
            BallSkinTransform skin = go.AddComponent<BallSkinTransform>();
            Kit.Set(skin, "ballPrefab", Scenes.LevelBall);
            Kit.Set(skin, "_soundPack", go.GetComponent<SoundPack>());
            Kit.Set(skin, "_trailPrefab", Trail(name + "Trail"));
        }, true);

        public static GameObject Trail(string name) => Prefabs.Get(name, false, go =>
        {
            go.AddComponent<PhotonView>();
            go.AddComponent<TrailRenderer>().sharedMaterial = Kit.Material(name);
            go.AddComponent<BallSkinTrail>();
        }, true);

        public static GameObject Effects => Prefabs.Get("BallEffects", false, go =>
        {
            go.AddComponent<PhotonView>();
            Kit.Obj("LaserBlow", Kit.Obj("Effects", go.transform).transform);
            BallSkinEffects effects = Kit.On<BallSkinEffects>(go);
            Kit.Set(effects, "ballPrefab", Scenes.LevelBall);
            Kit.Set(effects, "particleSystemPrefab", Prefabs.Get("LaserParticles", false, p => p.AddComponent<ParticleSystem>()));
        }, true);

        public static GameObject Shadow => Prefabs.Get("BallShadow", false, go =>
        {
            go.AddComponent<PhotonView>();
            Kit.On<BallSkinShadow>(go);
        }, true);

        public static GameObject Sound => Prefabs.Get("BallSound", false, go => go.AddComponent<BallSkinSound>(), true);
    }
}
