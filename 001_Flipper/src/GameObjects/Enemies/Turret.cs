/*
 * Defines a cannon enemy whose projectiles are rockets with a configurable turn speed, and carries
 * that speed through the editor's property grid and through level XML. TurnSpeed stores the value
 * in mRocketsTurnSpeed and copies it into every rocket already fired. ExportProperties and
 * EditorSerialize write the stored value, or Settings.ROCKET_DEFAULT_TURN_SPEED while none has
 * been set. InstantiateFromXmlElement builds a turret from an XML element and then lets
 * ParentUnserialize apply the Cannon-level fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;

namespace Flipper.GameObjects.Enemies
{
    public partial class Turret : Cannon
    {
        /// <summary>
        /// Key shared by ExportProperties and ImportProperties, so a value exported from the editor
        /// grid is read back under the same name.
        /// </summary>
        protected const string TurnSpeedKey = "Turn Speed";

        protected float? mRocketSpeed;
        /// <summary>
        /// Null until TurnSpeed is assigned; the export methods test for null and write the
        /// Settings default instead.
        /// </summary>
        protected float? mRocketsTurnSpeed;

        #region Properties

        /// <summary>
        /// Write-only: the value is stored in mRocketsTurnSpeed and pushed into every rocket
        /// already in mBullets.
        /// </summary>
        protected float TurnSpeed
        {
            set
            {
                mRocketsTurnSpeed = value;
                // Each element of mBullets must be a Rocket, because the cast on the next line
                // throws InvalidCastException for any other bullet type.
                foreach (var bullet in mBullets)
                {
                    var rocket = (Rocket) bullet;
                    rocket.TurnSpeed = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Overridden with an empty body so the Cannon's own bullet setup does not run for this
        /// type.
        /// </summary>
        protected override void InitializeButtlets()
        {
            // Do nothing here.
        }

        #region Editor Events

        public override Dictionary<string, string> ExportProperties()
        {
            var props = base.ExportProperties();
            // Dictionary.Add throws if the base dictionary already holds this key. The invariant
            // culture makes 0.02 export as "0.02" on every machine, so float.Parse with the same
            // culture in ImportProperties can read it back.
            props.Add(TurnSpeedKey,
                mRocketsTurnSpeed != null
                    ? mRocketsTurnSpeed.Value.ToString(CultureInfo.InvariantCulture)
                    : Settings.ROCKET_DEFAULT_TURN_SPEED.ToString(CultureInfo.InvariantCulture));
            return props;
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            // The base call writes the Cannon attributes first; only "turnSpeed" is added here.
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("turnSpeed",
                    mRocketsTurnSpeed != null
                        ? mRocketsTurnSpeed.Value.ToString(CultureInfo.InvariantCulture)
                        : Settings.ROCKET_DEFAULT_TURN_SPEED.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            base.ImportProperties(properties);
            if (properties.ContainsKey(TurnSpeedKey))
            {
                // Goes through the TurnSpeed setter rather than the field, so rockets already in
                // flight change their turn rate at once.
                TurnSpeed = float.Parse(properties[TurnSpeedKey], CultureInfo.InvariantCulture);
            }
        }

        #endregion

        public static Turret InstantiateFromXmlElement(XElement element)
        {
            float speed = Settings.ROCKET_DEFAULT_SPEED;
            float turnSpeed = Settings.ROCKET_DEFAULT_TURN_SPEED;
            // Both attributes are parsed with the invariant culture and allow thousands
            // separators, so "1,000.5" reads as 1000.5.
            float.TryParse(element.Attribute("speed").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out speed);
            float.TryParse(element.Attribute("turnSpeed").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out turnSpeed);
            var turret = new Turret(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                speed,
                turnSpeed);
            int timeBetweenBullets;
            // TimeBetweenBullets is assigned only when the attribute holds a valid integer;
            // otherwise the value set by the constructor stays.
            if (Int32.TryParse(element.Attribute("timeBetweenBullets").Value, out timeBetweenBullets))
            {
                turret.TimeBetweenBullets = timeBetweenBullets;
            }
            // Runs after construction so the shared base-class fields stored in the element are
            // applied to the finished turret.
            ParentUnserialize(element, turret);
            return turret;
        }
    }
}
