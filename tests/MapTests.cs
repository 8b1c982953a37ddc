/*
 * Checks the round-end debris cleanup and the bullet-trail clamp. PlayRound fires BattleStart and
 * then RoundEnd. Objects with RemoveAfterSeconds or DestructibleBoxDestruction are expected to be
 * destroyed, unless they sit under a Player, CharacterData or Gun. StartTrail builds a bullet with
 * a child TrailRenderer and sends Start to its RayCastTrail, after which the clamp must have been
 * applied when OptimizeBulletTrails is on. Each test depends on the entries set in the
 * constructor.
 */
using RoundsPatchFpsFix.Utils;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace RoundsPatchFpsFix.Tests
{
    public class MapTests
    {
        public MapTests()
        {
            _ = Host.Plugin;
            FpsFixConfig.CleanMapDebrisAfterRound.Value = true;
            FpsFixConfig.OptimizeBulletTrails.Value = true;
        }

        /// <summary>
        /// Creates a parent carrying a T, with a child that carries RemoveAfterSeconds. This shows
        /// that cleanup spares effects owned by that component.
        /// </summary>
        private static GameObject Under<T>(string name) where T : Component
        {
            GameObject owner = new GameObject(typeof(T).Name);
            owner.AddComponent<T>();
            GameObject child = new GameObject(name);
            child.transform.parent = owner.transform;
            child.AddComponent<RemoveAfterSeconds>();
            return child;
        }

        private static void PlayRound()
        {
            GameModeManager.TriggerHook("BattleStart");
            GameModeManager.TriggerHook("RoundEnd");
        }

        [Fact]
        public void RoundEnd_PurgesDebris_KeepsPlayerAndGunObjects()
        {
            GameObject impact = new GameObject("Impact");
            impact.AddComponent<RemoveAfterSeconds>();
            GameObject box = new GameObject("Box pieces");
            box.AddComponent<DestructibleBoxDestruction>();
            GameObject underPlayer = Under<Player>("Player effect");
            GameObject underData = Under<CharacterData>("Data effect");
            GameObject underGun = Under<Gun>("Gun effect");

            PlayRound();

            // Unity's overloaded == reports a destroyed object as null, which all these checks
            // rely on.
            Assert.True(impact == null);
            Assert.True(box == null);
            Assert.True(underPlayer != null && underData != null && underGun != null);
        }

        [Fact]
        public void RoundEnd_CleanupOff_LeavesDebris()
        {
            FpsFixConfig.CleanMapDebrisAfterRound.Value = false;
            GameObject impact = new GameObject("Impact");
            impact.AddComponent<RemoveAfterSeconds>();

            PlayRound();

            Assert.True(impact != null);
            // The surviving object is destroyed by hand, so it does not carry over into later
            // tests.
            Object.Destroy(impact);
        }

        internal static TrailRenderer StartTrail(float time, float minVertexDistance)
        {
            GameObject bullet = new GameObject("Bullet");
            GameObject trailObject = new GameObject("Trail");
            trailObject.transform.parent = bullet.transform;
            TrailRenderer trail = trailObject.AddComponent<TrailRenderer>();
            trail.time = time;
            trail.minVertexDistance = minVertexDistance;
            bullet.AddComponent<RayCastTrail>();
            // Start is sent at once, so the clamp runs without waiting for a frame.
            bullet.SendMessage("Start");
            return trail;
        }

        [Fact]
        public void BulletTrail_ClampedToShortLifeAndWideVertices()
        {
            // A 1 s trail with 0.02 vertex spacing becomes 0.2 s and 0.1, so time is capped at 0.2
            // and spacing is raised to at least 0.1.
            TrailRenderer trail = StartTrail(1f, 0.02f);
            Assert.Equal(0.2f, trail.time);
            Assert.Equal(0.1f, trail.minVertexDistance);

            // Values already inside the limits, 0.05 s and 0.5, are left unchanged.
            TrailRenderer shortTrail = StartTrail(0.05f, 0.5f);
            Assert.Equal(0.05f, shortTrail.time);
            Assert.Equal(0.5f, shortTrail.minVertexDistance);
        }

        [Fact]
        public void BulletTrail_OptimizerOff_LeavesTrail()
        {
            FpsFixConfig.OptimizeBulletTrails.Value = false;

            TrailRenderer trail = StartTrail(1f, 0.02f);

            Assert.Equal(1f, trail.time);
            Assert.Equal(0.02f, trail.minVertexDistance);
        }
    }
}
