/*
 * Wraps one Farseer body as an engine actor. Sizes, positions and offsets are converted from
 * pixels to meters on the way in, and Position is converted back on read. Each constructor builds
 * the body in the world of the scene's current plane, attaches box, polygon, circle,
 * texture-traced or edge-chain fixtures and sets the body type. It then calls InitCollisions,
 * which wraps every fixture in a shape, stores it in mShapes and registers it with the physics
 * system. Fixture events are routed through ProcessCollision, which looks up the two fixtures'
 * registered shapes, raises OnCollision and returns whether Farseer keeps the contact.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Controllers;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;

namespace UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics
{
	public class UePxActorFp : UePxActor
	{
		/// <summary>
		/// The Farseer body that every property, force and joint call forwards to; it lives in the
		/// world of the plane that was current when the constructor ran.
		/// </summary>
		Body mBody;
		/// <summary>
		/// Actor-level collision switch set by InitCollisions; ProcessCollision keeps a contact
		/// only when both actors' flags and both shapes' flags are on.
		/// </summary>
		bool mCollisionEnabled;
		/// <summary>
		/// Shape wrappers for the fixtures this actor tracks; ReplaceShape destroys exactly these
		/// fixtures, so a fixture that was never added here would survive a replace.
		/// </summary>
		List<UePxShape> mShapes = new List<UePxShape>();

		/// <summary>
		/// Creates a body with no fixtures and skips InitCollisions, so mCollisionEnabled stays
		/// false and mShapes stays empty until AddShape is called.
		/// </summary>
		internal UePxActorFp()
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			
			mBody = new Body(world);
		}		

		/// <summary>
		/// Builds a box as a four-vertex polygon: sizes are halved after conversion to meters and
		/// every corner is shifted by the converted offset, so the box is centred on the offset
		/// rather than on the body origin.
		/// </summary>
		internal UePxActorFp(float width, float height, float mass, Vector2 offset, ActorType actorType, bool forCollision)
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			mBody = new Body(world);
			float halfWidth = UePxPhysicsSystemFp.ConvertPixelsToMeters(width) * 0.5f;
			float halfHeight = UePxPhysicsSystemFp.ConvertPixelsToMeters(height) * 0.5f;
			Vertices vertices = new Vertices();
			offset = UePxPhysicsSystemFp.ConvertPixelsToMeters(offset);

			vertices.Add(new Vector2(-halfWidth, -halfHeight) + offset);  
			vertices.Add(new Vector2(halfWidth, -halfHeight) + offset);  
			vertices.Add(new Vector2(halfWidth, halfHeight) + offset);  
			vertices.Add(new Vector2(-halfWidth, halfHeight) + offset);
			
			Fixture fixture = FixtureFactory.AttachPolygon(vertices, mass, mBody);

			// An ActorType outside the three cases matches nothing and leaves the body type as it
			// was.
			switch(actorType)
			{
				case ActorType.Static :
				{
					fixture.Body.BodyType = BodyType.Static;
				}break;

				case ActorType.Kinematic :
				{
					fixture.Body.BodyType = BodyType.Kinematic;
				}break;

				case ActorType.Dynamic :
				{
					fixture.Body.BodyType = BodyType.Dynamic;
				}break;
			}

			// Collision reporting is requested here unconditionally; only the vertex-list
			// constructor lets the caller turn it off.
			InitCollisions(forCollision, true);
		}

		/// <summary>
		/// Each point is converted axis by axis from pixels to meters and used in the given order
		/// to build one polygon fixture.
		/// </summary>
		internal UePxActorFp(IEnumerable<Vector2> vertices, float mass, ActorType actorType, bool forCollision, bool needsCollisionReport)
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			mBody = new Body(world);
			Vertices vert = new Vertices();			

			foreach (Vector2 vextex in vertices)
			{
				vert.Add(new Vector2(UePxPhysicsSystemFp.ConvertPixelsToMeters(vextex.X),
										UePxPhysicsSystemFp.ConvertPixelsToMeters(vextex.Y)));
			}

			Fixture fixture = FixtureFactory.AttachPolygon(vert, mass, mBody);

			switch(actorType)
			{
				case ActorType.Static :
				{
					fixture.Body.BodyType = BodyType.Static;
				}break;

				case ActorType.Kinematic :
				{
					fixture.Body.BodyType = BodyType.Kinematic;
				}break;

				case ActorType.Dynamic :
				{
					fixture.Body.BodyType = BodyType.Dynamic;
				}break;
			}

			// With needsCollisionReport false, no event handlers are attached, but the shapes are
			// still tracked and registered, so IsColliding can still see their contacts.
			InitCollisions(forCollision, needsCollisionReport);
		}

		/// <summary>
		/// Radius and offset are both converted, so the circle's centre sits at the converted
		/// offset in the body's local frame.
		/// </summary>
		internal UePxActorFp(float radius, float mass, Vector2 offset, ActorType actorType, bool forCollision)
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			mBody = BodyFactory.CreateBody(world);
			FixtureFactory.AttachCircle(UePxPhysicsSystemFp.ConvertPixelsToMeters(radius), mass, mBody, UePxPhysicsSystemFp.ConvertPixelsToMeters(offset));

			switch(actorType)
			{
				case ActorType.Static :
				{
					mBody.BodyType = BodyType.Static;
				}break;

				case ActorType.Kinematic :
				{
					mBody.BodyType = BodyType.Kinematic;
				}break;

				case ActorType.Dynamic :
				{
					mBody.BodyType = BodyType.Dynamic;
				}break;
			}

			InitCollisions(forCollision, true);
		}

		internal UePxActorFp(Texture2D polygonTexture, float mass, ActorType actorType, bool forCollision)
		{
			mShapes = new List<UePxShape>();
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			mBody = BodyFactory.CreateBody(world);
			// GetData fills one packed uint per texel row by row, so the buffer must hold exactly
			// Width * Height entries.
			uint[] data = new uint[polygonTexture.Width * polygonTexture.Height];

			polygonTexture.GetData(data);

			// Each texel is read as a packed uint. The outline is traced from this data at the
			// texture's width in pixels, moved so the texture centre (the sprite's pivot) is the
			// body origin, then scaled.
			Vertices textureVertices = PolygonTools.CreatePolygon(data, polygonTexture.Width, true);
			Vector2 centre = new Vector2(polygonTexture.Width, polygonTexture.Height) * -0.5f;
			textureVertices.Translate(ref centre);
			// The scale is a fixed 0.02 per pixel: a 64 by 32 texture, once centred to span
			// -32..32 by -16..16, ends up spanning -0.64..0.64 by -0.32..0.32.
			Vector2 scale = new Vector2(0.02f, 0.02f);
			textureVertices.Scale(ref scale);
			// Ear clipping splits the traced outline into convex pieces, because each Farseer
			// polygon fixture must be convex; all the pieces are attached to the same body.
			List<Vertices> list = EarclipDecomposer.ConvexPartition(textureVertices);
			List<Fixture> lstFixture = FixtureFactory.AttachCompoundPolygon(list, mass, mBody);

			// Reads the body back from the first fixture, which needs the decomposition to yield
			// at least one piece.
			mBody = lstFixture[0].Body;

			switch(actorType)
			{
				case ActorType.Static :
				{
					mBody.BodyType = BodyType.Static;
				}break;

				case ActorType.Kinematic :
				{
					mBody.BodyType = BodyType.Kinematic;
				}break;

				case ActorType.Dynamic :
				{
					mBody.BodyType = BodyType.Dynamic;
				}break;
			}

			InitCollisions(forCollision, true);
		}

		/// <summary>
		/// Builds a static chain of edge fixtures through the given pixel points, with collision on
		/// and reporting requested.
		/// </summary>
		internal UePxActorFp(List<Vector2> vertices)
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			mBody = BodyFactory.CreateBody(world);
			mBody.BodyType = BodyType.Static;

			List<Vector2> ueVertices = new List<Vector2>();

			foreach (Vector2 vextex in vertices)
			{
				ueVertices.Add(new Vector2(UePxPhysicsSystemFp.ConvertPixelsToMeters(vextex.X),
												UePxPhysicsSystemFp.ConvertPixelsToMeters(vextex.Y)));
			}

			// Each segment runs from point i-1 to point i, so a list of N points gives N-1
			// edges. Fewer than two points gives a body with no fixtures.
			for(int i = 1; i < ueVertices.Count; i++)
			{
				EdgeShape edge = new EdgeShape(ueVertices[i - 1], ueVertices[i]);

				// Neighbouring points become ghost vertices, so a body sliding along the chain
				// meets a continuous surface at interior joints. With points p0..p3, the middle
				// edge p1-p2 gets p0 as Vertex0 and p3 as Vertex3, while each end edge gets only
				// its inner neighbour.
				if(i - 2 >= 0)
				{
					edge.HasVertex0 = true;
					edge.Vertex0 = ueVertices[i - 2];
				}

				if(i + 1 < ueVertices.Count)
				{
					edge.HasVertex3 = true;
					edge.Vertex3 = ueVertices[i + 1];
				}

				mBody.CreateFixture(edge);
			}

			InitCollisions(true, true);
		}

		public override bool Enabled { get => mBody.Enabled; set => mBody.Enabled = value; }
		/// <summary>
		/// Exposes the raw body to the other wrapper classes in the assembly.
		/// </summary>
		internal Body Body { get => mBody; }

		/// <summary>
		/// Raised from ProcessCollision when both fixtures of a contact map to registered, enabled
		/// shapes; a handler can set CancelCollision to ask for the contact to be dropped.
		/// </summary>
		public override event UeCollisionHandler OnCollision;

		public override UePxJoint AddFixedAngleJoint()
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			// The joint involves only this body and keeps its rotation fixed.
			return new UePxJointFp(JointFactory.CreateFixedAngleJoint(world, mBody));
		}

		public override UePxJoint AddRevoluteJoint(UePxActor otherActor, Vector2 anchor)
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			// Joining to null or to an actor of another wrapper type yields null instead of a
			// joint.
			Body otherBody = (otherActor as UePxActorFp)?.mBody;

			if(otherBody != null)
				return new UePxJointFp(JointFactory.CreateRevoluteJoint(world, mBody, otherBody, UePxPhysicsSystemFp.ConvertPixelsToMeters(anchor)));

			return null;
		}

		public override UePxJoint AddDistanceJoint(UePxActor otherActor, Vector2 anchorA, Vector2 anchorB)
		{
			World world = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World;
			// Both anchors are converted from pixels to meters; a null or non-Farseer actor gives
			// null.
			Body otherBody = (otherActor as UePxActorFp)?.mBody;

			if(otherBody != null)
				return new UePxJointFp(JointFactory.CreateDistanceJoint(world, mBody, otherBody, 
																		UePxPhysicsSystemFp.ConvertPixelsToMeters(anchorA),
																		UePxPhysicsSystemFp.ConvertPixelsToMeters(anchorB)));

			return null;
		}

		/// <summary>
		/// Farseer builds the rectangle around the converted offset; the result is then wrapped,
		/// wired for collision reports and tracked, so a later ReplaceShape can remove it.
		/// </summary>
		public override UePxShape AddShape(float width, float height, float mass, Vector2 offset)
		{
			Fixture fixture = FixtureFactory.AttachRectangle(UePxPhysicsSystemFp.ConvertPixelsToMeters(width),
															 UePxPhysicsSystemFp.ConvertPixelsToMeters(height),
															 mass,
															 UePxPhysicsSystemFp.ConvertPixelsToMeters(offset),
															 mBody);

			UePxShapeFp shape = new UePxShapeFp(this, fixture);
			InitShapeCollision(shape, true);
			mShapes.Add(shape);

			return shape;
		}

		public override UePxShape AddShape(float radius, float mass, Vector2 offset)
		{
			Fixture fixture = FixtureFactory.AttachCircle(UePxPhysicsSystemFp.ConvertPixelsToMeters(radius),
														  mass,
														  mBody,
														  UePxPhysicsSystemFp.ConvertPixelsToMeters(offset));

			UePxShapeFp shape = new UePxShapeFp(this, fixture);
			InitShapeCollision(shape, true);
			mShapes.Add(shape);

			return shape;
		}

		/// <summary>
		/// Every tracked fixture is destroyed before the new polygon is attached, so the body ends
		/// with exactly one tracked fixture; points are converted as whole vectors.
		/// </summary>
		public override void ReplaceShape(IEnumerable<Vector2> vertexList, float mass)
		{
			foreach (UePxShape oldShape in mShapes)
			{
				mBody.DestroyFixture(((UePxShapeFp)oldShape).Fixture);
			}

			mShapes.Clear();

			Vertices vertices = new Vertices();

			foreach (Vector2 vertex in vertexList)
			{
				vertices.Add(UePxPhysicsSystemFp.ConvertPixelsToMeters(vertex));
			}

			Fixture fixture = FixtureFactory.AttachPolygon(vertices, mass, mBody);

			UePxShapeFp shape = new UePxShapeFp(this, fixture);
			InitShapeCollision(shape, true);
			mShapes.Add(shape);
		}

		/// <summary>
		/// Unlike the box constructor, this box is centred on the body origin with no offset.
		/// </summary>
		public override void ReplaceShape(float width, float height, float mass)
		{
			foreach (UePxShape oldShape in mShapes)
			{
				mBody.DestroyFixture(((UePxShapeFp)oldShape).Fixture);
			}

			mShapes.Clear();

			float halfWidth = UePxPhysicsSystemFp.ConvertPixelsToMeters(width) * 0.5f;
			float halfHeight = UePxPhysicsSystemFp.ConvertPixelsToMeters(height) * 0.5f;
			Vertices vertices = new Vertices();

			vertices.Add(new Vector2(-halfWidth, -halfHeight));  
			vertices.Add(new Vector2(halfWidth, -halfHeight));  
			vertices.Add(new Vector2(halfWidth, halfHeight));  
			vertices.Add(new Vector2(-halfWidth, halfHeight));
			
			Fixture fixture = FixtureFactory.AttachPolygon(vertices, mass, mBody);

			UePxShapeFp shape = new UePxShapeFp(this, fixture);
			InitShapeCollision(shape, true);
			mShapes.Add(shape);
		}

		public override void ReplaceShape(float radius, float mass, Vector2 offset)
		{
			// The tracked fixtures are replaced by one circle with the given radius, mass and
			// offset.
			foreach (UePxShape oldShape in mShapes)
			{
				mBody.DestroyFixture(((UePxShapeFp)oldShape).Fixture);
			}

			mShapes.Clear();

			Fixture fixture = FixtureFactory.AttachCircle(UePxPhysicsSystemFp.ConvertPixelsToMeters(radius),
														  mass,
														  mBody,
														  UePxPhysicsSystemFp.ConvertPixelsToMeters(offset));

			UePxShapeFp shape = new UePxShapeFp(this, fixture);
			InitShapeCollision(shape, true);
			mShapes.Add(shape);
		}

		/// <summary>
		/// Only Position is converted between pixels and meters in this class; velocities, forces
		/// and impulses pass through in physics units.
		/// </summary>
		public override Vector2 Position { get => UePxPhysicsSystemFp.ConvertMetersToPixels(mBody.Position);
											 set => mBody.Position = UePxPhysicsSystemFp.ConvertPixelsToMeters(value); } 
		/// <summary>
		/// Farseer stores the body rotation in radians.
		/// </summary>
		public override float Orientation { get => mBody.Rotation; set => mBody.Rotation = value; } 
		public override float Mass { get => mBody.Mass; set => mBody.Mass = value; } 

		public override float MomentOfInertia { get => mBody.Inertia; set => mBody.Inertia = value; } 
		public override bool FixedRotation { get => mBody.FixedRotation; set => mBody.FixedRotation = value; } 

		/// <summary>
		/// Maps Farseer body types onto engine types one to one; the getter falls back to Static,
		/// and the setter ignores values outside the three cases.
		/// </summary>
		public override ActorType ActorType { get
											  {
													switch(mBody.BodyType)
													{
														case BodyType.Static : 
														{
															return ActorType.Static;
														}

														case BodyType.Dynamic : 
														{
															return ActorType.Dynamic;
														}

														case BodyType.Kinematic : 
														{
															return ActorType.Kinematic;
														}
													}

													return ActorType.Static;
												}
												set
												{
													switch(value)
													{
														case ActorType.Static : 
														{
															mBody.BodyType = BodyType.Static;
														}break;

														case ActorType.Dynamic : 
														{
															mBody.BodyType = BodyType.Dynamic;
														}break;

														case ActorType.Kinematic : 
														{
															mBody.BodyType = BodyType.Kinematic;
														}break;
													}
												} } 

		/// <summary>
		/// Only stores the flag; it takes effect when ProcessCollision next reads it during a
		/// contact event.
		/// </summary>
		public override bool CollisionEnabled { get => mCollisionEnabled; set => mCollisionEnabled = value; } 
		public override bool IsStatic { get => mBody.IsStatic; set => mBody.IsStatic = value; } 

		public override void ApplyForce(Vector2 force)
		{
			mBody.ApplyForce(force);
		}

		public override void ApplyLinearImpulse(Vector2 force)
		{
			mBody.ApplyLinearImpulse(force);
		}

		public override void Dispose()
		{
			UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.RemoveActor(this);
		}

		public override float AngularVelocity { get => mBody.AngularVelocity; set => mBody.AngularVelocity = value; } 
		public override Vector2 LinearVelocity { get => mBody.LinearVelocity; set => mBody.LinearVelocity = value; } 
		public override float LinearDamping { get => mBody.LinearDamping; set => mBody.LinearDamping = value; } 
		public override float AngularDamping { get => mBody.AngularDamping; set => mBody.AngularDamping = value; } 
		public override bool IgnoreGravity { get => mBody.IgnoreGravity; set => mBody.IgnoreGravity = value; }
		
		/// <summary>
		/// The getter reads only the first fixture, so the body needs at least one fixture; the
		/// setter writes all fixtures, so the values stay uniform.
		/// </summary>
		public override float Friction { get => mBody.FixtureList[0].Friction; 
										 set
										 {
											foreach(Fixture fix in mBody.FixtureList)
											{
												fix.Friction = value;
											} 
										 } } 
		public override float Restitution { get => mBody.FixtureList[0].Restitution; 
											set
											{
												foreach(Fixture fix in mBody.FixtureList)
												{
													fix.Restitution = value;
												} 
											}} 
		/// <summary>
		/// Bullet mode makes Farseer use continuous collision detection for this body, so fast
		/// bodies do not pass through thin ones.
		/// </summary>
		public override bool CCDEnabled { get => mBody.IsBullet; set => mBody.IsBullet = value; } 
		public override List<UePxShape> Shapes { get => mShapes; }

		public override void ResetMovement()
		{
			mBody.ResetDynamics();
		}

		public override bool IsColliding()
		{
			int numContactingActors = 0;

			// The loop returns true on the first touching contact whose two shapes are both registered and
			// both have collision enabled. Otherwise the result is false.
			if(mBody.ContactList != null)
			{
				for(ContactEdge contact = mBody.ContactList; contact != null; contact = contact.Next)
				{
					// Shapes are looked up by their Farseer shape object, so a fixture that never
					// went through InitShapeCollision yields null and its contact is ignored.
					UePxShape shapeA = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.GetShape(contact.Contact.FixtureA.Shape);
					UePxShape shapeB = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.GetShape(contact.Contact.FixtureB.Shape);

					if(contact.Contact.IsTouching() && shapeA != null && shapeB != null && shapeA.CollisionEnabled && shapeB.CollisionEnabled)
					{
						return true;
					}
				}
			}

			return numContactingActors > 0;
		}

		/// <summary>
		/// Called by Farseer for each new contact. The world manifold gives the normal and points
		/// in meters, and the points are converted to pixels before dispatch. The returned bool
		/// tells Farseer whether to keep the contact.
		/// </summary>
		bool CollisionHandler(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{
			Vector2 normal;
			FixedArray2<Vector2> points;
			contact.GetWorldManifold(out normal, out points);
			// The manifold normal points from the contact's first fixture to its second; handlers
			// get it pointing from the other body toward their own.
			if (contact.FixtureA == fixtureA)
				normal = -normal;
			Vector2[] pixelPoints = new Vector2[2];

			pixelPoints[0] = UePxPhysicsSystemFp.ConvertMetersToPixels(points[0]);
			pixelPoints[1] = UePxPhysicsSystemFp.ConvertMetersToPixels(points[1]);

			return ProcessCollision(fixtureA, fixtureB, UeCollisionEventType.Colliding, normal, pixelPoints);
		}

		/// <summary>
		/// Both separation and AfterCollision report CollisionEnd with no normal or points, and the
		/// result of ProcessCollision is discarded.
		/// </summary>
		void SeparationHandler(Fixture fixtureA, Fixture fixtureB)
		{	
			ProcessCollision(fixtureA, fixtureB, UeCollisionEventType.CollisionEnd, null, null);
		}

		/// <summary>
		/// Raised before contact is resolved; it always returns true, so a CancelCollision set by a
		/// handler during this event does not stop the contact.
		/// </summary>
		bool AproximationHandler(Fixture fixtureA, Fixture fixtureB)
		{	
			ProcessCollision(fixtureA, fixtureB, UeCollisionEventType.AboutToCollide, null, null);

			return true;
		}

		void AfterCollisionHandler(Fixture fixtureA, Fixture fixtureB, Contact contact)
		{	
			ProcessCollision(fixtureA, fixtureB, UeCollisionEventType.CollisionEnd, null, null);
		}

		/// <summary>
		/// A contact is kept only when both fixtures map to enabled, registered shapes, no handler
		/// cancelled it, and both actors and both shapes have collision enabled. Example: if the
		/// other actor's CollisionEnabled is false, the result is false even when no handler
		/// cancels.
		/// </summary>
		bool ProcessCollision(Fixture fixtureA, Fixture fixtureB, UeCollisionEventType collisionEventType, 
			Vector2? contactNormal, Vector2[] points)
		{
			UePxShape shapeA = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.GetShape(fixtureA.Shape);
			UePxShape shapeB = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.GetShape(fixtureB.Shape);
			bool processingResult = true;

			if(shapeA != null && shapeB != null && shapeA.Enabled && shapeB.Enabled)
			{
				if(OnCollision != null)
				{
					UeCollisionEventArgs args = new UeCollisionEventArgs(shapeA, shapeB, collisionEventType, contactNormal, points);
					OnCollision(this, args);
					processingResult = !args.CancelCollision;
				}

				return processingResult && shapeA.Actor.CollisionEnabled && shapeA.CollisionEnabled
										&& shapeB.Actor.CollisionEnabled && shapeB.CollisionEnabled;
			}
			else if(shapeA != null && shapeA.Actor.ActorType == ActorType.Static && shapeA.Actor.CollisionEnabled && shapeB == null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Wraps every fixture already on the body, so it must run after the constructor has
		/// attached its fixtures.
		/// </summary>
		void InitCollisions(bool toCollide, bool needsCollisionReport)
		{
			mCollisionEnabled = toCollide;

			foreach(Fixture fix in mBody.FixtureList)
			{
				UePxShapeFp shape = new UePxShapeFp(this, fix);
				mShapes.Add(shape);
				InitShapeCollision(shape, needsCollisionReport);
			}
		}

		/// <summary>
		/// Handlers are attached only when the shape has collision enabled and reporting is
		/// requested, but the geometry is always registered, so GetShape can find the shape in
		/// ProcessCollision and IsColliding.
		/// </summary>
		void InitShapeCollision(UePxShapeFp shape, bool needsCollisionReport)
		{
			if(shape.CollisionEnabled)
			{
				if(needsCollisionReport)
				{
					shape.Fixture.OnCollision += CollisionHandler;
					shape.Fixture.OnSeparation += SeparationHandler;
					shape.Fixture.BeforeCollision += AproximationHandler;
					shape.Fixture.AfterCollision += AfterCollisionHandler;
				}
			}

			UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.AddActorGeometry(shape.Fixture.Shape, shape);
		}
	}
}
