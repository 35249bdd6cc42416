/*
 * Implements a static, non-colliding lever that starts to swing between -π/4 and +π/4 radians when
 * Switch is called, and on reaching the far side toggles every wall listed under its id. The
 * static LeverWallMap links an integer id to the walls a lever drives; the constructors and the
 * LeverId setter make sure a list exists for the id, and Destroy removes it. Update advances the
 * swing at one radian per second of game time. Reset returns the lever to its default side and
 * cancels any swing in progress.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Flipper.GameObjects
{
    public class Lever : CollidableGameObject
    {
        /// <summary>
        /// Static and shared by all levers: each id owns the list of walls that levers with that id
        /// toggle. Levers constructed with the same id share one list.
        /// </summary>
        public static readonly Dictionary<int, List<SwitchableWall>> LeverWallMap = new Dictionary<int, List<SwitchableWall>>();
        private int mLeverId;
        private bool mPulledRight;
        /// <summary>
        /// The side the lever rests on after construction or Reset, while mPulledRight tracks the
        /// current side.
        /// </summary>
        private bool mIsDefaultRight;
        private bool mSwitching;

         /// <summary>
         /// Reassigning removes the old id's entry, together with any walls listed under it, then
         /// makes sure a list exists for the new id.
         /// </summary>
         private int LeverId
        {
            get { return mLeverId; }
            set
            {
                LeverWallMap.Remove(mLeverId);
                mLeverId = value;
                if (!LeverWallMap.ContainsKey(mLeverId))
                {
                    LeverWallMap.Add(mLeverId, new List<SwitchableWall>());
                }
            }
        }

        public Lever(Vector2 position)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Lever"), 90, 157, 0, new Vector2(0, -33.5f), ActorType.Static)
        {
            // Takes the lowest free id: with 0 and 1 taken, the lever gets 2.
            int id = 0;
            while (LeverWallMap.ContainsKey(id)) id++;
            mLeverId = id;
            LeverWallMap.Add(mLeverId, new List<SwitchableWall>());
            mPulledRight = false;
            mIsDefaultRight = false;
            Orientation = -MathHelper.Pi / 4;
            Actor.CollisionEnabled = false;
        }
        /// <summary>
        /// An existing list for leverId is reused rather than replaced, so walls already registered
        /// under that id stay linked.
        /// </summary>
        public Lever(Vector2 position, int leverId, bool isDefaultRight)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Lever"), 90, 157, 0, new Vector2(0, -33.5f), ActorType.Static)
        {
            mLeverId = leverId;
            if (!LeverWallMap.ContainsKey(mLeverId))
            {
                LeverWallMap.Add(mLeverId, new List<SwitchableWall>());
            }
            mPulledRight = isDefaultRight;
            mIsDefaultRight = isDefaultRight;
            // Rests at +π/4 on the right side and at -π/4 on the left.
            Orientation = MathHelper.Pi / 4 * (isDefaultRight ? 1 : -1);
            Actor.CollisionEnabled = false;
        }

        /// <summary>
        /// The pulled state, orientation and switching flag are restored to their defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            mPulledRight = mIsDefaultRight;
            Orientation = MathHelper.Pi / 4 * (mIsDefaultRight ? 1 : -1);
            mSwitching = false;
        }

        public override void Destroy()
        {
            base.Destroy();
            LeverWallMap.Remove(LeverId);
        }

        public override void SetOrientation(float orientation)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (mSwitching)
            {
                // Swings at one radian per second toward the side opposite mPulledRight: a left
                // lever turns positive and a right lever turns negative.
                Orientation += (mPulledRight ? -1 : 1) * (float) gameTime.ElapsedGameTime.TotalSeconds;
                // A left lever starting at -π/4 passes +π/4 after about π/2 ≈ 1.57 s. The sign
                // test stops a lever that is still on its starting side from counting as arrived.
                if (Math.Abs(Actor.Orientation) > MathHelper.Pi / 4)
                {
                    if (Math.Sign((Actor.Orientation)) == (mPulledRight ? -1 : 1))
                    {
                        if (LeverWallMap.ContainsKey(LeverId))
                        {
                            foreach (var wall in LeverWallMap[LeverId])
                            {
                                wall.Switch();
                            }
                        }
                        // Flipping the side and clearing the flag together end the swing, so the
                        // next Switch heads back the other way.
                        mPulledRight = !mPulledRight;
                        mSwitching = false;
                    }
                }
                
            }
        }

        /// <summary>
        /// Calling again while the lever is already swinging has no further effect.
        /// </summary>
        public void Switch()
        {
            mSwitching = true;
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("LeverId", LeverId.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("isDefaultRight", mIsDefaultRight.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>
            {
                { "LeverId", LeverId.ToString(CultureInfo.InvariantCulture) },
                { "isDefaultRight", mIsDefaultRight.ToString(CultureInfo.InvariantCulture) },
            };
        }

        /// <summary>
        /// Setting LeverId here re-keys the shared map. A new mIsDefaultRight does not move the
        /// lever until Reset.
        /// </summary>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("LeverId"))
            {
                LeverId = int.Parse(properties["LeverId"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("isDefaultRight"))
            {
                mIsDefaultRight = bool.Parse(properties["isDefaultRight"]);
            }
        }

        public bool PulledRight
        {
            get { return mPulledRight; }
        }

        public bool Switching
        {
            get { return mSwitching; }
        }

        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        /// <summary>
        /// Needs the position, LeverId and isDefaultRight attributes. ParentUnserialize then
        /// applies the saved scale, orientation and start position over the constructor's values.
        /// </summary>
        public static Lever InstantiateFromXmlElement(XElement element)
        {
            Lever l = new Lever(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                                     Int32.Parse(element.Attribute("LeverId").Value, CultureInfo.InvariantCulture), Boolean.Parse(element.Attribute("isDefaultRight").Value));
            CollidableGameObject.ParentUnserialize(element, l);
            return l;
        }
    }
}
