/*
 * Marks points in a level that carry a camera zoom factor. Each checkpoint adds itself to the
 * static ZoomCheckpoints list when it is built, and Destroy removes it, so the list holds the live
 * checkpoints sorted by X. The zoom factor defaults to 1 and is stored through ExportProperties
 * and ImportProperties and through the zoomFactor XML attribute, always in invariant culture. The
 * marker sprite is visible only in the editor, and SetPosition moves the checkpoint only there.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;

namespace Flipper.GameObjects.Cameras
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The zoom checkpoint.
    /// </summary>
    public class ZoomCheckpoint : NonCollidableGameObject
    {
        /// <summary>
        /// The list of zoom checkpoints.
        /// </summary>
        public static List<ZoomCheckpoint> ZoomCheckpoints = new List<ZoomCheckpoint>();

        /// <summary>
        /// The zoom factor of the checkpoint.
        /// </summary>
        private float mZoomFactor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomCheckpoint"/> class.
        /// </summary>
        /// <param name="position">
        /// The position.
        /// </param>
        public ZoomCheckpoint(Vector2 position)
                : base(position, "zoomCheckpointMarker", false)
        {
            // The list is re-sorted on every add, which keeps it in ascending X order of the
            // positions at construction; a later move does not re-sort it.
            ZoomCheckpoints.Add(this);
            ZoomCheckpoints.Sort((p1, p2) => p1.Position.X.CompareTo(p2.Position.X));

            // The marker goes on the last layer of the current plane's 2D scene. SetLayer is
            // empty, so the marker stays on this layer.
            m2DObject.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers
                [UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers.Count - 1];
            mZoomFactor = 1;
        }

        /// <summary>
        /// Gets the zoom factor.
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                return mZoomFactor;
            }
        }

        /// <inheritdoc/>
        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            // Moves apply only in the editor and only when the call is not flagged as an update,
            // so during play SetPosition has no effect.
            if (GameManager.Instance.InEditor && !isUpdate)
            {
                base.SetPosition(position, false);
            }
        }

        /// <inheritdoc/>
        public override void SetScale(Vector2 scale)
        {
        }

        /// <inheritdoc/>
        public override void Reset()
        {
        }

        /// <inheritdoc/>
        public override void SetLayer(UeLayer2D layer)
        {
        }

        /// <inheritdoc/>
        public override void Destroy()
        {
            // The checkpoint is taken out of the static list before base teardown, so destroyed
            // checkpoints do not stay in it.
            ZoomCheckpoints.Remove(this);
            base.Destroy();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Visibility is recomputed every frame, so the marker shows while in the editor and is
            // hidden in play.
            m2DObject.Visible = GameManager.Instance.InEditor;
        }

        /// <inheritdoc/>
        public override Dictionary<string, string> ExportProperties()
        {
            // Invariant culture keeps the decimal point fixed: 1.5 is written as "1.5" and never
            // as "1,5".
            return new Dictionary<string, string>
                       {
                               { "ZoomFactor", mZoomFactor.ToString(CultureInfo.InvariantCulture) }
                       };
        }

        /// <inheritdoc/>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            // A missing key leaves the current factor as it is. An unparsable value throws,
            // because float.Parse has no guard here.
            if (properties.ContainsKey("ZoomFactor"))
            {
                mZoomFactor = float.Parse(properties["ZoomFactor"], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Serializes this instance as xml.
        /// </summary>
        /// <param name="objectNode">
        /// The object node.
        /// </param>
        /// <returns>
        /// true
        /// </returns>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            // The attribute name zoomFactor matches the one InstantiateFromXmlElement reads back.
            objectNode.SetAttribute("zoomFactor", mZoomFactor.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// The instantiate from xml element.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// The <see cref="ZoomCheckpoint"/>.
        /// </returns>
        public static ZoomCheckpoint InstantiateFromXmlElement(XElement element)
        {
            // The position is read before the try block, so a missing position attribute still
            // throws; only the zoom factor falls back.
            var checkpoint = new ZoomCheckpoint(LevelLoader.UnserializeVector2(element.Attribute("position").Value));

            // A missing or unparsable zoomFactor both give 1. For example, "abc" throws a
            // FormatException, which is caught below.
            try
            {
                if (element.Attribute("zoomFactor") != null)
                {
                    checkpoint.mZoomFactor = float.Parse(element.Attribute("zoomFactor").Value, CultureInfo.InvariantCulture);
                }
                else
                {
                    checkpoint.mZoomFactor = 1;
                }
            }
            catch (Exception)
            {
                checkpoint.mZoomFactor = 1;
            }

            return checkpoint;
        }
    }
}
