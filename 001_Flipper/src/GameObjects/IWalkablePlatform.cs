/*
 * Exposes a surface's angle, movement direction and physics actor; Spikey reads the same Angle and
 * MovementDirection from a Wall.
 */
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
	public interface IWalkablePlatform
	{
		float Angle { get; }
		Vector2 MovementDirection { get; }
		UePxActor Actor { get; }
	}
}
