/*
 * Tests particle systems outside a level. Jump subclasses JumpParticleSystem, placed at (100,
 * 100), to reach its protected particles pool. The tests check that an emission spawns four
 * particles at the system position plus the offset, that drawing moves and then retires them, and
 * that the pool caps live particles at 400. Other tests load emitters and rain from the level XML
 * files and check that they draw and export their properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Flipper.GameObjects.ParticleSystems;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.Scene2D.Particles;
using Xunit;

namespace Flipper.Tests.Engine
{
    [Collection("Game")]
    public class ParticleSystemTests
    {
        /// <summary>
        /// Live keeps only the active entries of the protected particles array, so a retired
        /// particle drops out of the count.
        /// </summary>
        private class Jump : JumpParticleSystem
        {
            public Jump() : base(new Vector2(100, 100)) { }

            public UeParticle[] Live
            {
                get { return particles.Where(p => p.Active).ToArray(); }
            }
        }

        private readonly GameFixture mGame;

        public ParticleSystemTests(GameFixture game)
        {
            mGame = game;
        }

        /// <summary>
        /// Builds a GameTime whose elapsed time is the given seconds and whose total time is zero.
        /// Draw receives this as one frame's step.
        /// </summary>
        private static GameTime Step(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void EmittedParticlesMoveAndRetireToThePool()
        {
            mGame.Do(() =>
            {
                var jump = new Jump();
                jump.AddParticles(new Vector2(3, 40));
                Assert.Equal(4, jump.Live.Length);
                // The offset (3, 40) plus the system position (100, 100) gives (103, 140) for
                // every new particle.
                Assert.All(jump.Live, p => Assert.Equal(new Vector2(103, 140), p.Position));

                jump.Draw(Step(0.1), null);
                Assert.All(jump.Live, p => Assert.NotEqual(new Vector2(103, 140), p.Position));

                // A one-second step retires all four particles. The next AddParticles takes them
                // from the pool again, so the count is back at four.
                jump.Draw(Step(1), null);
                Assert.Empty(jump.Live);
                jump.AddParticles(Vector2.Zero);
                Assert.Equal(4, jump.Live.Length);
                jump.Destroy();
            });
        }

        [Fact]
        public void ALevelEmitterWithABirthRateOfZeroDrawsWithoutThrowing()
        {
            mGame.Do(() =>
            {
                foreach (string file in new[] { "FlipRunner.xml", "CatJump.xml", "GirlWalk.xml" })
                {
                    foreach (XElement element in XDocument.Load(Path.Combine("Content", "Levels", file)).Descendants("Object")
                        .Where(o => o.Attribute("birthRate") != null))
                    {
                        // Setting birthRate to 0 gives an emitter with nothing to emit. It must
                        // still survive two draws; its other attributes stay as the level file
                        // sets them.
                        element.SetAttributeValue("birthRate", "0");
                        var emitter = (ParticleEmitterGameObject)LevelLoader.InstantiateObjectFromXmlElement(element);
                        emitter.Draw(Step(0.1), null);
                        emitter.Draw(Step(0.1), null);
                        emitter.Destroy();
                    }
                }
            });
        }

        [Fact]
        public void RainLoadedFromItsLevelElementKeepsItsHalfLength()
        {
            mGame.Do(() =>
            {
                XElement element = XDocument.Load(Path.Combine("Content", "Levels", "CatJump.xml")).Descendants("Object")
                    .First(o => o.Attribute("type").Value == "RainParticleSystem");
                var rain = (RainParticleSystem)LevelLoader.InstantiateObjectFromXmlElement(element);
                // The values are compared as strings, so the exported value must match the
                // attribute text exactly.
                Assert.Equal(element.Attribute("halfLength").Value, rain.ExportProperties()["halfLength"]);
                rain.Destroy();
            });
        }

        [Fact]
        public void EmissionStopsWhenThePoolIsUsedUp()
        {
            mGame.Do(() =>
            {
                var jump = new Jump();
                // 101 emissions of four particles would make 404. The count stays at 400, so once
                // 100 emissions fill the pool the last emission adds nothing.
                for (int i = 0; i < 101; i++)
                    jump.AddParticles(Vector2.Zero);
                Assert.Equal(400, jump.Live.Length);
                jump.Destroy();
            });
        }
    }
}
