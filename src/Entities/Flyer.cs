/*
 * Implements a flying rigged mob: the server copy decides its moves, and its network replicas only
 * replay them. A separate wing animation player runs beside the body rig. Its "flap" keyframes
 * call Flap on the server, which picks a direction from the target or at random and hands it to
 * PerformAction. PerformAction sets velocity and animations and, unless the instance is a PooBrain
 * replica, broadcasts the action; replicas apply it through NetworkDeserializeCurrentAction. Each
 * Update also retargets every 500 ms, mirrors the sprite by horizontal velocity and turns the body
 * toward the flap heading at a capped rate.
 */
using Demina;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Utils;
using System;
using System.Collections.Generic;

namespace SpaceGame.Entities
{
  class Flyer : Mobs.RiggedMob
  {
    #region Private Fields
    /// <summary>
    /// Drives the wing clips separately from the body's _animationPlayer; its keyframe events
    /// trigger flaps.
    /// </summary>
    private AnimationPlayer _wingAnimationPlayer;

    private float _walkSpeed = 0.15f;

    /// <summary>
    /// Last action performed; NetworkSerializeCurrentAction sends it to replicas.
    /// </summary>
    private FlyerAction _curAction = FlyerAction.HOVER;
    /// <summary>
    /// Heading from GeomUtils.angleRadToVector, multiplied by _flapPower or _divePower to get
    /// velocity; it also sets the body's target rotation.
    /// </summary>
    private Vector2 _flapDirection = new Vector2(0, 0);
    /// <summary>
    /// FLY_IN_DIRECTION scales the heading by this; replicas overwrite it with the server's value.
    /// </summary>
    private float _flapPower = 3f;
    private float _divePower = 9f;

    /// <summary>
    /// True from a dive until velocity drops below 0.5 on both axes in UpdateWithAI.
    /// </summary>
    private bool _diving = false;

    private int _timeToTick = 500; //every 500 ms
    /// <summary>
    /// Countdown that resets to _timeToTick whenever it drops below zero.
    /// </summary>
    private int _curTimeToTick = 500; //every 500 ms

    /// <summary>
    /// Rotation the body turns toward each Update, derived from _flapDirection.
    /// </summary>
    private float _destRot;
    #endregion
    #region Public Properties
    #endregion
    #region Constructors
    /// <summary>
    /// Loads the body and wing clips, passes the four wing clips to Hide together with the wing
    /// player, and starts in flying movement with a random heading.
    /// </summary>
    public Flyer()
      : base(24, 30, 6)
    {
      _livingEntityType = LivingEntityType.FLYER;

      Name = "Flyer";

      AddAnimation("hover", ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyer_fly"));
      AddAnimation("dive", ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyer_dive"));
      AddAnimation("die_air", ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyer_death_air"));
      AddAnimation("die_ground", ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyer_death_ground"));

      StartAnimation("hover");

      _wingAnimationPlayer = new AnimationPlayer();
      List<Animation> extraAnims = new List<Animation>();

      Animation wingAnim = ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyerwings_flap");
      extraAnims.Add(wingAnim);
      _wingAnimationPlayer.AddAnimation("wing_flap", wingAnim);
      wingAnim = ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyerwings_dive");
      extraAnims.Add(wingAnim);
      _wingAnimationPlayer.AddAnimation("wing_dive", wingAnim);
      wingAnim = ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyerwings_death_air");
      extraAnims.Add(wingAnim);
      _wingAnimationPlayer.AddAnimation("wing_die_air", wingAnim);
      wingAnim = ContentHandler.GetAnimation("Animations/Mobs/Flyer/flyerwings_death_ground");
      extraAnims.Add(wingAnim);
      _wingAnimationPlayer.AddAnimation("wing_die_ground", wingAnim);

      _wingAnimationPlayer.StartAnimation("wing_flap");

      Hide("origin_Thing", _wingAnimationPlayer, extraAnims);

      // Flap keyframes come from the wing animation, so flaps follow the wing beat.
      _wingAnimationPlayer.KeyframeTriggerEvent += KeyframeTriggerEvent;

      _speed = _walkSpeed;
      _jumpHeight = 6;
      _frictionScale = 0.25f; 
      _animationOffsetX += 22;
      _animationOffsetY += 15;

      EyeOffset = new Vector2(Width / 2, Height / 2 - 20);
      MaxHealth = 10f;

      isFlipped = true;

      MovementState = MOVEMENT_STATE_FLYING;
      // Gives _flapDirection a heading before the first flap.
      PickRandomDirection();

      // Registers two collision points on the jaw bone at different texture offsets.
      BoneCollisionPoint point = new BoneCollisionPoint();
      point.BoneName = "flyer_jaw";
      point.CollisionPointTextureOffset = new Vector2(-27, 23);
      BoneCollisionPoints.Add(point);

      point = new BoneCollisionPoint();
      point.BoneName = "flyer_jaw";
      point.CollisionPointTextureOffset = new Vector2(-23, 8);
      BoneCollisionPoints.Add(point);
    }
    #endregion
    #region Public Methods
    public override void Update(GameTime gameTime, Map map)
    {
      base.Update(gameTime, map);

      // Wings animate even while dying, so the death clips keep playing.
      _wingAnimationPlayer.Update(gameTime);

      // A dying flyer skips AI, melee, facing and rotation; only base and wing animation still
      // run.
      if (Dying)
      {
        return;
      }

      UpdateFlyingAwareness(gameTime);

      // PooBrain replicas take their actions from the network instead of choosing targets.
      if (!PooBrain)
      {
        UpdateWithAI(gameTime, map);
      }

      UpdateMelee(gameTime);

      // Zero horizontal velocity keeps the previous facing.
      if(_vel.X < 0)
      {
        isFlipped = false;
      }
      else if(_vel.X > 0)
      {
        isFlipped = true;
      }

      {
        // The target angle is the flap heading, turned half a circle when not flipped and then
        // wrapped into 0..2π; for example, a heading of 3π/2 when unflipped becomes 5π/2 and wraps
        // to π/2.
        double angle = GeomUtils.DirectionVector2AngleRad(_flapDirection);

        if (!isFlipped)
        {
          angle += Math.PI;
        }
        if (angle > Math.PI * 2)
        {
          angle -= Math.PI * 2;
        }
        if (angle < 0)
        {
          angle += Math.PI * 2;
        }

        _destRot = (float)angle;
      }

      float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000;
      // The body turns at most π radians per second; at 16 ms per frame that is about 0.05 rad per
      // step.
      float rotationSpeed = (float)(Math.PI * elapsedTime);

      {
        // The gap between the current and destination angle is computed in degrees and converted
        // back. Its sign picks the turn direction, and a gap smaller than one step snaps straight
        // to _destRot so the body does not overshoot back and forth.
        float rotMov = (float)GeomUtils.DegreeToRadian(GeomUtils.diffAngleDeg((float)GeomUtils.RadianToDegree(_rotation), (float)GeomUtils.RadianToDegree(_destRot)));
        if (Math.Abs(rotMov) < rotationSpeed)
        {
          _rotation = _destRot;
        }
        else if (rotMov < 0)
        {
          _rotation += rotationSpeed;
        }
        else if (rotMov > 0)
        {
          _rotation -= rotationSpeed;
        }
      }
    }

    public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
    {
      base.Draw(spriteBatch, screenGameFieldPosition);
      
      // Includes the map's loop offset for this entity, because the wings are drawn apart from the
      // body.
      float loopDifference = _map.DetermineEntityLoopOffsetX(this);
      // Wings sit 10 px right and 3 px up from the body origin, mirrored to -10 when flipped, and
      // share the body's rotation and alpha.
      Vector2 wingOffset = new Vector2(10, -3);
      if (isFlipped)
      {
        wingOffset.X = wingOffset.X * -1;
      }

      // Wings are hidden once IsDead, while dying frames still show them.
      if (!IsDead)
      {
        _wingAnimationPlayer.Draw(spriteBatch, new Vector2(loopDifference + wingOffset.X + DisplayPos.X - screenGameFieldPosition.X + _animationOffsetX, DisplayPos.Y + wingOffset.Y - screenGameFieldPosition.Y + _animationOffsetY), isFlipped, false, _rotation, Color.White * _alpha);
      }
    }
    #endregion
    #region Private Methods
    protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
    {
      base.KeyframeTriggerEvent(sender, e);

      // Only the server runs the flap logic; clients receive the resulting action over the
      // network.
      if (e.TriggerString == "flap" && SpaceGame._server._serverRunning && !IsDead && !Dying)
      {
        Flap();
      }
    }

    /// <summary>
    /// With a target within 2000 of its X, Y, the flyer dives at targets 50 to 200 away, backs off
    /// from closer ones and flies toward farther ones. A target beyond 2000 leaves the current
    /// motion unchanged, and without a target the flyer wanders.
    /// </summary>
    private void Flap()
    {
      if (Target != null)
      {
        if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.X, Target.Y, 2000f))
        {
          float direction = GeomUtils.getAimAngleRad(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y);
          if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y, 200f))
          {
            if (GeomUtils.isWithin(CurGlobalCenter.X, CurGlobalCenter.Y, Target.CurGlobalCenter.X, Target.CurGlobalCenter.Y, 50f))
            {
              // Too close: the aim is reversed so the flyer moves away instead of diving.
              direction += (float)Math.PI;
            }
            else
            {
              Vector2 flapVec = GeomUtils.angleRadToVector(direction);
              _flapDirection = flapVec;
              // Collisions are on only for the dive; UpdateWithAI turns them off again when the
              // dive stalls.
              CollisionsEnabled = true;
              PerformAction(FlyerAction.DIVE);
              return;
            }
          }

          Vector2 flapVector = GeomUtils.angleRadToVector(direction);
          _flapDirection = flapVector;
          PerformAction(FlyerAction.FLY_IN_DIRECTION);
          return;
        }
      }
      else
      {
        // Wander step: a draw below 0.35 takes a fresh random heading; otherwise the flyer keeps
        // its current heading and picks a new one only if that heading is zero.
        double rand = MathUtils.random.NextDouble();
        if(rand < .10)
        {
          PerformAction(FlyerAction.HOVER);
        }
        if (rand < .35)
        {
          PickRandomDirection();
          PerformAction(FlyerAction.FLY_IN_DIRECTION);
          return;
        }

        if(_flapDirection.X == 0 && _flapDirection.Y == 0)
        {
          PickRandomDirection();
        }

        PerformAction(FlyerAction.FLY_IN_DIRECTION);
      }
    }

    /// <summary>
    /// Picks a random heading from a 45° arc, plus π half the time. When Y is below TILE_WIDTH *
    /// 100 the arc is [π/2, 3π/4); otherwise it is [3π/8, 5π/8), centred on π/2. For example, a
    /// draw of 0.5 gives 5π/8 in the first case and π/2 in the second.
    /// </summary>
    private void PickRandomDirection()
    {
      Vector2 flapVec;
      if (Y < (Map.TILE_WIDTH * 100))
      {
        float startDir = (float)(Math.PI / 4); //or 45 degrees
        float dir = (float)(Math.PI / 2) + (float)(MathUtils.random.NextDouble() * (double)startDir);

        if (MathUtils.random.NextDouble() < 0.5)
        {
          dir += (float)(Math.PI);
        }

        flapVec = GeomUtils.angleRadToVector(dir);
      }
      else
      {
        float startDir = (float)(Math.PI / 4); //or 45 degrees
        float dir = (float)((Math.PI / 2) - (startDir / 2)) + (float)(MathUtils.random.NextDouble() * (double)startDir);

        if (MathUtils.random.NextDouble() < 0.5)
        {
          dir += (float)(Math.PI);
        }

        flapVec = GeomUtils.angleRadToVector(dir);
      }
      _flapDirection = (flapVec);
    }

    /// <summary>
    /// On the server, retargets to the nearest player within 1200 that has line of sight; if none
    /// qualifies, the current Target is kept.
    /// </summary>
    public override void DamagedByEntity(DynamicEntity entityDamager)
    {
      if (SpaceGame._server._serverRunning)
      {
        List<PlayerEntity> validTargets = new List<PlayerEntity>();
        foreach (PlayerEntity p in SpaceGame._map.Players)
        {
          if (GeomUtils.isWithin(p.CurGlobalCenter.X, p.CurGlobalCenter.Y, CurGlobalCenter.X, CurGlobalCenter.Y, 1200f) && HasLOSTo(new IntPoint((int)CurGlobalCenter.X, (int)CurGlobalCenter.Y), new IntPoint((int)p.CurGlobalCenter.X, (int)p.CurGlobalCenter.Y), SpaceGame._map))
          {
            validTargets.Add(p);
          }
        }
        {
          LivingEntity closestTarget = null;
          {
            float closestDistance = float.MaxValue;
            foreach (PlayerEntity p in validTargets)
            {
              // Ranks candidates by distance to the player's X, Y rather than to its center.
              float length = GeomUtils.distance(CurGlobalCenter.X, CurGlobalCenter.Y, p.X, p.Y);
              if (closestTarget == null)
              {
                closestTarget = p;
                closestDistance = length;
              }
              else if (length < closestDistance)
              {
                closestTarget = p;
                closestDistance = length;
              }
            }
            if (closestTarget != null)
            {
              Target = closestTarget;
            }
          }
        }
      }
    }

    private void UpdateWithAI(GameTime gameTime, Map map)
    {
      // A dive ends when speed falls below 0.5 on both axes; collisions go off and the flyer
      // hovers.
      if (_diving && Math.Abs(Velocity.X) < 0.5 && Math.Abs(Velocity.Y) < 0.5)
      {
        _diving = false;
        CollisionsEnabled = false;
        PerformAction(FlyerAction.HOVER);
      }

      // Counts down by the Milliseconds part of the frame time; at 16 ms frames the retarget check
      // runs about every 32 frames.
      _curTimeToTick -= gameTime.ElapsedGameTime.Milliseconds;
      if (_curTimeToTick < 0)
      {
        _curTimeToTick = _timeToTick;
        // Player targets are kept as they are; only non-player targets are dropped when dead,
        // dying or out of sight.
        if (!(Target is PlayerEntity))
        {
          if (Target != null && Target is LivingEntity)
          {
            LivingEntity le = Target as LivingEntity;
            if (le.IsDead || le.Dying)
            {
              Target = null;
            }
          }
          if (Target != null)
          {
            if (!HasLOSTo(new IntPoint((int)CurGlobalCenter.X, (int)CurGlobalCenter.Y), new IntPoint((int)Target.CurGlobalCenter.X, (int)Target.CurGlobalCenter.Y), _map))
            {
              Target = null;
            }
          }
        }
        // Without a player target, picks the nearest NewAnt in the chunk's NearbyMobs that has
        // line of sight; if there is none, Target becomes null.
        if(Target == null || !(Target is PlayerEntity))
        {
          Entities.Enemies.NewAnt closestTarget = null;
          float closestLength = 0;
          foreach (LivingEntity le in CurChunk.NearbyMobs)
          {
            if (le is Entities.Enemies.NewAnt)
            {
              float length = GeomUtils.distance(CurGlobalCenter.X, CurGlobalCenter.Y, le.CurGlobalCenter.X, le.CurGlobalCenter.Y);
              if (closestTarget == null || length < closestLength)
              {
                if (HasLOSTo(new IntPoint((int)CurGlobalCenter.X, (int)CurGlobalCenter.Y), new IntPoint((int)le.CurGlobalCenter.X, (int)le.CurGlobalCenter.Y), _map))
                {
                  closestTarget = le as Entities.Enemies.NewAnt;
                  closestLength = length;
                }
              }
            }
          }
          Target = closestTarget;
        }
      }
    }

    public override void Damaged()
    {
      base.Damaged();
    }

    /// <summary>
    /// FLY_IN_DIRECTION sets velocity to heading × _flapPower (3 by default). DIVE sets it to
    /// heading × 9 and blends faster, at 0.125. HOVER only blends the animations back. The server
    /// copy then broadcasts the action, and PooBrain replicas do not re-send what they received.
    /// </summary>
    private void PerformAction(FlyerAction flyerAction)
    {
      _curAction = flyerAction;

      switch (flyerAction)
      {
        case FlyerAction.FLY_IN_DIRECTION:
          {
            Velocity = _flapDirection * _flapPower;
          }
          break;
        case FlyerAction.HOVER:
          {
            _animationPlayer.TransitionToAnimation("hover", 0.25f);
            _wingAnimationPlayer.TransitionToAnimation("wing_flap", 0.25f);
          }
          break;
        case FlyerAction.DIVE:
          {
            _diving = true;
            Velocity = _flapDirection * _divePower;
            _animationPlayer.TransitionToAnimation("dive", 0.125f);
            _wingAnimationPlayer.TransitionToAnimation("wing_dive", 0.125f);
          }
          break;
      }

      if (!PooBrain)
      {
        SpaceGame._server.NEWSendLivingEntityAction(this);
      }
    }

    /// <summary>
    /// Starts the air death clips on both body and wings; loot drops only on the server, so
    /// replicas do not add extra items.
    /// </summary>
    protected override void StartDeath()
    {
      base.StartDeath();

      isMoving = false;
      _animationPlayer.TransitionToAnimation("die_air", 0.25f);
      _wingAnimationPlayer.TransitionToAnimation("wing_die_air", 0.25f);

      if (SpaceGame._server._serverRunning)
      {
        InventoryItem item = new Entities.Items.Materials.MaterialRawPoultry();
        // Each item pops at the flyer's horizontal centre, with its bottom on the flyer's bottom
        // edge.
        GetMap().PopItemAt(X + Width / 2, Y + Height - item.Height, item, 5, 7);

        int featherCount = MathUtils.random.Next(2, 4);
        for(int i = 0; i < featherCount; i++)
        {
          item = new Entities.Items.Materials.MaterialFeather();
          GetMap().PopItemAt(X + Width / 2, Y + Height - item.Height, item, 5, 7);
        }
      }
    }

    public override void Collided(string sideName, Map map)
    {
      base.Collided(sideName, map);

      // Switches to the ground death clip once on landing; checking both the current and the
      // pending animation keeps repeated bottom collisions from restarting the blend.
      if (Dying && sideName == "bottom" && _animationPlayer.CurrentAnimation != "die_ground" && _animationPlayer.transitionAnimation != "die_ground")
      {
        _animationPlayer.TransitionToAnimation("die_ground", 0.25f);
        _wingAnimationPlayer.TransitionToAnimation("wing_die_ground", 0.25f);
      }
    }

    public override void NetworkSerialize(NetOutgoingMessage outmsg)
    {
      // Spawn message: type byte, id, X, Y. NetworkDeserializeFlyer starts reading at the id, so
      // it expects the type byte to have been read already.
      outmsg.Write((byte)LivingEntityType.FLYER);
      outmsg.Write(LivingEntityID);

      outmsg.Write(X);
      outmsg.Write(Y);
    }

    public static Flyer NetworkDeserializeFlyer(NetIncomingMessage inmsg)
    {
      int livingEntityId = inmsg.ReadInt32();
      float x = inmsg.ReadFloat();
      float y = inmsg.ReadFloat();
      
      Flyer flyer = new Flyer();
      flyer.LivingEntityID = livingEntityId;
      flyer.X = x;
      flyer.Y = y;
      // Marks the new instance as a replica, which runs no AI and rebroadcasts no actions.
      flyer.PooBrain = true;

      return flyer;
    }

    public override void NetworkSerializeCurrentAction(NetOutgoingMessage outmsg)
    {
      // Heading X, Y and power follow only for FLY_IN_DIRECTION; NetworkDeserializeCurrentAction
      // must read the same fields in the same order.
      outmsg.Write((byte)_curAction);
      if (_curAction == FlyerAction.FLY_IN_DIRECTION)
      {
        outmsg.Write(_flapDirection.X);
        outmsg.Write(_flapDirection.Y);
        outmsg.Write(_flapPower);
      }
    }

    public override void NetworkDeserializeCurrentAction(NetIncomingMessage inmsg)
    {
      // Other actions carry no heading, so a replica's DIVE uses the _flapDirection it already
      // holds.
      FlyerAction flyerAction = (FlyerAction)inmsg.ReadByte();

      if(flyerAction == FlyerAction.FLY_IN_DIRECTION)
      {
        _flapDirection.X = inmsg.ReadFloat();
        _flapDirection.Y = inmsg.ReadFloat();
        _flapPower = inmsg.ReadFloat();
      }

      PerformAction(flyerAction);
    }
    #endregion
  }
}
