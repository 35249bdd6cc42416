/*
 * Defines an object tied to a start and an end WaypointMarker, with RecalculateDirection, Destroy,
 * and property import and export as string key-value pairs.
 */
using System.Collections.Generic;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
	public interface IMoveableObject
	{
		WaypointMarker StartMarker { get; }
		WaypointMarker EndMarker { get; }

		void Destroy();
		void RecalculateDirection();
		void ImportProperties(Dictionary<string, string> properties);
		Dictionary<string, string> ExportProperties();
	}
}
