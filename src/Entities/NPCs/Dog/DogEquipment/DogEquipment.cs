/*
 * Drives a turret carried on a dog: it has its own animation player, follows the dog's body bone,
 * aims at the dog's target and fires 9mm rounds. UpdateAttached runs each frame. It finds the
 * pivot and barrel points, eases _rotation toward the target angle and clamps it to the side the
 * dog faces. It then spawns a round if the default animation is playing. DrawAttached draws the
 * harness at the body bone and the turret animation with the same rotation rule. Firing switches
 * to the fire animation, and the keyframe handler restores default when fire completes, so the
 * fire animation's length sets the fire rate.
 */
using System;
using System.Collections.Generic;
using Demina;
using System.Xml.Serialization;
using Lidgren.Network;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceGame.Entities;
using SpaceGame.Entities.NPCs.Dog.DogEquipment;
using SpaceGame.Entities.Items.Weapons.Guns.Projectiles;
using SpaceGame.Utils;
using SpaceGame.Items;

namespace SpaceGame.Entities.NPCs.Dog.DogEquipment
{
    class DogEquipment : InventoryItem
    {
        /// <summary>
        /// The compiled texture and its dictionary are the source of the harness art; the inventory
        /// icon instead comes from the dog_ball item bounds.
        /// </summary>
        private static string _compiledTexturePath = "Animations/DogEquipment/dogEnergyCannonCompiled";
        private static string _compiledTextureDictPath = "Animations/DogEquipment/dogEnergyCannonDict";
        static string _boneAttachName = "dog_body";
        static string _barrelBoneName = "energy_barrel";

        static string _harnessTextureName = "dog_energy_cannon";

        TextureBounds _harnessTextureBounds;

        /// <summary>
        /// This player is separate from the dog's own animation player and holds only the turret's
        /// default and fire animations.
        /// </summary>
        AnimationPlayer _animationPlayer;
        List<Animation> _animations = new List<Animation>(); // This holds a list of animations on the item so we can hide bones later

        /// <summary>
        /// Target angle in radians, wrapped once toward 0..2π before _rotation eases toward it.
        /// </summary>
        float _destRotation;

        /// <summary>
        /// Order matters here: AddAnimation needs _animationPlayer to exist, and Hide only affects
        /// animations already added, so it comes last.
        /// </summary>
        public DogEquipment() : base(0, 0, ContentHandler.GetItemTextureBounds("dog_ball")) 
        {
            Name = "Dog Turret";
            Description = "A dog turret";

            ad = ContentHandler.GetTexture(_compiledTexturePath); // Load me up the compiled texture

            _harnessTextureBounds = ContentHandler.getTextureBounds(_harnessTextureName, _compiledTextureDictPath); // Load me up the texture bounds

            _animationPlayer = new AnimationPlayer();
            // The subscription lets the fire animation's completion trigger reset the turret to
            // default.
            _animationPlayer.KeyframeTriggerEvent += new KeyframeTriggerEventHandler(KeyframeTriggerEvent);

            AddAnimation("default", ContentHandler.GetAnimation("Animations/DogEquipment/dog_energycannon_default"));
            AddAnimation("fire", ContentHandler.GetAnimation("Animations/DogEquipment/dog_energycannon_fire"));

            _animationPlayer.StartAnimation("default");

            // Hides the originThing bone in every keyframe of both animations, so it is never
            // drawn.
            Hide("originThing");
        }

        protected virtual void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            // Only an animationComplete trigger while fire is playing restarts default. This reset
            // re-arms firing, because UpdateAttached shoots only while default is current.
            if (e.TriggerString == "animationComplete")
            {
                if (_animationPlayer.CurrentAnimation == "fire")
                {
                    _animationPlayer.StartAnimation("default");
                }
            }
        }

        // DOG PARAM SHOULD BE OPTIONAL (!!!)
        public void UpdateAttached(GameTime gameTime, DogNPC dog)
        {
            // The turret animation is advanced first, so the barrel bone read below and the fire
            // check use this frame's state.
            _animationPlayer.Update(gameTime);

            // we need an abs position for the head
            int index = dog._animationPlayer.GetBoneTransformIndex(_boneAttachName);
            BoneTransformation bt = dog._animationPlayer.BoneTransformations[index];

            // Starts from the dog's drawn position: the entity position plus its animation offset.
            Vector2 headPos = new Vector2(dog.X + dog._animationOffsetX, dog.Y + dog._animationOffsetY);

            // The bone X is mirrored by facing. Example: dog X 100, offset 35, bone X 10 gives 145
            // when flipped and 125 otherwise.
            if (dog.isFlipped)
            {
                headPos.X += bt.Position.X;
            }
            else
            {
                headPos.X -= bt.Position.X;
            }

            // Now, we need the position of the energy barrel
            index = _animationPlayer.GetBoneTransformIndex(_barrelBoneName);
            // The barrel bone comes from the turret's own player, is mirrored the same way and is
            // later rotated about headPos.
            bt = _animationPlayer.BoneTransformations[index];

            Vector2 barrelPos = new Vector2(dog.X + dog._animationOffsetX, dog.Y + dog._animationOffsetY);
            if (dog.isFlipped)
            {
                barrelPos.X += bt.Position.X;
            }
            else
            {
                barrelPos.X -= bt.Position.X;
            }

            // Figure out where we should point (angleheheheheheheh)
            DynamicEntity target = dog.Target;


            // HACK: totally jank trying to invert shit. Need to rewrite all this trig realy quick lol
            if (target != null)
            {
                // The aim angle runs from the pivot to the target's centre.
                _destRotation = GeomUtils.getAimAngleRad(headPos.X, headPos.Y, target.CurGlobalCenter.X, target.CurGlobalCenter.Y);
            }
            else
            {
                // Without a target, the idle aim is 90° when flipped and 270° otherwise, the
                // midpoints of the two clamp ranges below.
                if (dog.isFlipped)
                {
                    _destRotation = (float)GeomUtils.DegreeToRadian(90); // aim toward the right when not targeting anyone
                }
                else
                {
                    _destRotation = (float)GeomUtils.DegreeToRadian(270);
                }
            }

            // A single wrap only, so angles are brought into 0..2π only when they lie between -2π
            // and 4π.
            if (_destRotation > Math.PI * 2)
            {
                _destRotation -= MathHelper.TwoPi;
            }

            if (_destRotation < 0)
            {
                _destRotation += MathHelper.TwoPi;
            }

            // Smoothly adjust rotation if it is not equal to the destination
            if (_rotation != _destRotation)
            {
                // The turn speed is 2 radians per second; at 16 ms elapsed, delta is 0.032 rad.
                float delta = ((float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f) * (.5f * 4);
                // A positive diff lowers _rotation and a negative one raises it. A diff no larger
                // than one step snaps to the destination, so the turret does not overshoot back
                // and forth.
                float diff = GeomUtils.diffAngleDeg(_rotation, _destRotation);

                if (Math.Abs(diff) <= delta)
                {
                    _rotation = _destRotation;
                }
                else
                {
                    if (diff > 0)
                    {
                        _rotation -= delta;
                    }
                    else
                    {
                        _rotation += delta;
                    }
                }
            }


            // CLAMPIN!!!!!!!
            if (dog.isFlipped)
            {
                // minimum 20, max 160
                float min = (float)GeomUtils.DegreeToRadian(20);
                // When flipped, rotation is held within 20°..160° (about 0.35..2.79 rad); facing
                // the other way, within 200°..340° (about 3.49..5.93 rad).
                float max = (float)GeomUtils.DegreeToRadian(160);

                if (_rotation < min)
                {
                    _rotation = min;
                }
                else if (_rotation > max)
                {
                    _rotation = max;
                }
            }
            else
            {
                // min is 200, max is 340
                float min = (float)GeomUtils.DegreeToRadian(200);
                float max = (float)GeomUtils.DegreeToRadian(340);

                if (_rotation < min)
                {
                    _rotation = min;
                }
                else if (_rotation > max)
                {
                    _rotation = max;
                }
            }

            // get our weapon point transformed holy shit!
            // and yes this adjustment is HACKIER AND HACKIER!!
            float adjustedRotation = _rotation;
            // A quarter turn is subtracted when flipped and added otherwise. This adjusted angle
            // rotates the barrel point and sets each round's direction.
            if (dog.isFlipped)
            {
                adjustedRotation -= (float)(MathHelper.PiOver2);
            }
            else
            {
                adjustedRotation += (float)(MathHelper.PiOver2);
            }

            // Turns the barrel point about the body pivot, so rounds spawn at the rotated muzzle.
            barrelPos = GeomUtils.rotatePoint(barrelPos, headPos, adjustedRotation);

            // FIRE
            if (target != null)
            {
                // Firing needs a target, the default animation, and the target on the side the dog
                // faces: right of the dog when flipped, left otherwise.
                if (_animationPlayer.CurrentAnimation == "default")
                {
                    if (dog.isFlipped)
                    {
                        if (target.CurGlobalCenter.X > dog.CurGlobalCenter.X)
                        {
                            // Flipped rounds use the adjusted angle plus π. Example: _rotation 90°
                            // gives an adjusted angle of 0, so the round travels at π.
                            Projectile round = new Round_9mm(barrelPos.X, barrelPos.Y, 5, 5, adjustedRotation + MathHelper.Pi, dog);
                            EntityHandler.AddTopProjectile(dog._map, round);
                            // Switching to fire blocks further shots until the keyframe handler
                            // restores default.
                            _animationPlayer.StartAnimation("fire");
                        }
                    }
                    else
                    {
                        if (target.CurGlobalCenter.X < dog.CurGlobalCenter.X)
                        {
                            Projectile round = new Round_9mm(barrelPos.X, barrelPos.Y, 5, 5, adjustedRotation, dog);
                            EntityHandler.AddTopProjectile(dog._map, round);
                            _animationPlayer.StartAnimation("fire");
                        }
                    }
                }                
            }
        }

        // This is a instance method because this instance can assume the muzzle is the origin, so we dont need that stuff
        public void DrawAttached(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, DogNPC attachedDog)
        {
            
            // we need an abs position for the head
            int index = attachedDog._animationPlayer.GetBoneTransformIndex(_boneAttachName);
            BoneTransformation bt = attachedDog._animationPlayer.BoneTransformations[index];

            // Here the body bone's Y is included in the pivot, and X is mirrored as in
            // UpdateAttached.
            Vector2 headPos = new Vector2(attachedDog.X + attachedDog._animationOffsetX, attachedDog.Y + attachedDog._animationOffsetY + bt.Position.Y);

            if (attachedDog.isFlipped)
            {
                headPos.X += bt.Position.X;
            }
            else
            {
                headPos.X -= bt.Position.X;
            }

            // we also need the pivot position
            spriteBatch.Begin();

            // Shifts the harness two pixels up from the pivot.
            Vector2 pivotFixer = new Vector2(0, -2);

            if (attachedDog.isFlipped)
            {
                // The harness follows the body bone's rotation, negated when the sprite is flipped
                // horizontally. Subtracting screenGameFieldPosition turns world coordinates into
                // screen coordinates.
                spriteBatch.Draw(ad, headPos + pivotFixer - screenGameFieldPosition, _harnessTextureBounds.Location, Color.White, -bt.Rotation, _harnessTextureBounds.Origin, 1, SpriteEffects.FlipHorizontally, 0);
            }
            else
            {
                spriteBatch.Draw(ad, headPos + pivotFixer - screenGameFieldPosition, _harnessTextureBounds.Location, Color.White, bt.Rotation, _harnessTextureBounds.Origin, 1, SpriteEffects.None, 0);
            }

            // The harness gets its own Begin/End pair, so the caller must not have an open batch
            // on this spriteBatch when calling.
            spriteBatch.End();

            // Calculate the dog turret's rotation
            float adjustedRotation = _rotation;
            // The turret draw angle adds π when flipped and π/2 always. At idle, flipped 90° and
            // unflipped 270° both draw at 360°.
            if (attachedDog.isFlipped)
            {
                adjustedRotation += (float)Math.PI; // 180
            }

            adjustedRotation += (float)(Math.PI / 2); // 90

            _animationPlayer.Draw(spriteBatch, headPos - screenGameFieldPosition, attachedDog.isFlipped, false, adjustedRotation, Color.White, Vector2.One, Matrix.Identity);
        }

        /// <summary>
        /// Registers the animation with the player and also keeps it in _animations, which Hide
        /// scans. Animations added after a Hide call are not affected by it.
        /// </summary>
        public void AddAnimation(string animationName, Animation animation)
        {
            _animationPlayer.AddAnimation(animationName, animation);

            _animations.Add(animation);
        }

        /// <summary>
        /// Matches bones by the index the player reports for the name and marks that bone hidden in
        /// every keyframe of every registered animation.
        /// </summary>
        public void Hide(string boneName)
        {
            int index = _animationPlayer.GetBoneTransformIndex(boneName);

            foreach (Animation animation in _animations)
            {
                foreach (Keyframe keyframe in animation.Keyframes)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        if (bone.SelfIndex == index)
                        {
                            bone.Hidden = true;
                        }
                    }
                }
            }
        }
    }
}
