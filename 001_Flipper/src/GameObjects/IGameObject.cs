/*
 * Defines the members a placeable level object exposes: position, size, layer, bounds, tint,
 * scale, orientation and visibility, with setters for changing them. Destroy and Reset handle its
 * lifetime, EditorSerialize writes it into an XmlElement, and ImportProperties and
 * ExportProperties move its settings as string key-value pairs.
 */
using System.Collections.Generic;
using System.Xml;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TiledLib;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Flipper.GameObjects
{
	public interface IGameObject
	{
		Vector2 StartPosition { get; set; }
		Vector2 Position { get; }
		int Width { get; }
		int Height { get; }
		UeLayer2D Layer { get; }
		Rectangle BoundingBox { get; }
		Color ColorToMultiply { get; set; }
		Vector2 Scale { get; }
		float Orientation { get; }
		bool Visible { get; set; }

		void Destroy();
		void Reset();
		void SetPosition(Vector2 position, bool isUpdate);
		void SetScale(Vector2 scale);
		void SetOrientation(float orientation);
		void SetLayer(UeLayer2D layer);
		bool EditorSerialize(XmlElement objectNode);
		void ImportProperties(Dictionary<string, string> properties);
		Dictionary<string, string> ExportProperties();
	}
}
