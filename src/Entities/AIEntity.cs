/*
 * Runs a floating AI companion that sits at the owning player's laser point, or at a position
 * given by MoveToGlobalPosition, and is drawn only while it is faded in. Say, SayQuiet and the
 * IsActive setter switch it on. A dying dialogue box or a timed-out quiet message switches it off,
 * and Update turns that flag into an alpha that rises or falls by 4 per second. SetEmotionalState
 * starts a 500 ms transition: Update swaps the face sprite at the halfway point while Draw
 * overlays two alternating flash sprites. Draw also recomputes _aiCenter, which the next Update
 * uses to light the map.
 */
namespace SpaceGame.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;
    using global::SpaceGame.UI;
    using global::SpaceGame.Entities.Items;
    using global::SpaceGame.Dialogue;
    using global::SpaceGame.Entities.Enemies;
    using global::SpaceGame.Utils;

    class AIEntity : Entity
    {
        /// <summary>
        /// One texture plus its sprite map; every rectangle fetched in the constructor is looked up
        /// by name in this map and drawn from this texture.
        /// </summary>
        private static String _texturePath = "SpriteSheets/Creatures/aiSpriteSheet";
        private static String _textureMapPath = "SpriteSheets/Creatures/aiSpriteSheetMap";

        /// <summary>
        /// Milliseconds each flash overlay frame stays up before Update advances _transitionFrame.
        /// </summary>
        private static float _timeBetweenTransitionFrames = 100f;
        /// <summary>
        /// Length in ms of an emotion transition. The face swaps once less than half of it (250 ms)
        /// remains, and Draw derives the overlay strength from the fraction left.
        /// </summary>
        private static float _transitionTime = 500f;
        private static float _checkForTargetsTime = 1000f;
        private static float _provideHelpfulAdviceTime = 10000f;

        private String _name = "AGIS";

        /// <summary>
        /// Rebuilt by every Draw that gets past the alpha check and read by Update for the light,
        /// so the light uses the center from the previous Draw.
        /// </summary>
        public Vector2 _aiCenter = new Vector2(0f, 0f);
        
        private PlayerEntity _owningPlayer;
        private Texture2D _texture;

        private Rectangle _baseSpriteBounds;
        private Rectangle _glowBounds;
        /// <summary>
        /// Face sprite for each of the nine states added in the constructor; Update indexes it at
        /// the swap, so a state not added there would throw KeyNotFoundException.
        /// </summary>
        private Dictionary<AIEmotionalStateType, Rectangle> _emotionalStateToBoundsDict = new Dictionary<AIEmotionalStateType,Rectangle>();

        private List<Rectangle> _emotionalStateTransitionSprites = new List<Rectangle>();

        /// <summary>
        /// Drives the fade direction in Update; cleared when a quiet message times out or the
        /// current dialogue box dies.
        /// </summary>
        private bool _isActive;

        private AIEmotionalStateType _curEmotionalState;
        /// <summary>
        /// Empty until the first swap. A fade-in forces that swap in the same Update that raises
        /// alpha, so Draw never shows the empty value.
        /// </summary>
        private Rectangle _curEmotionalStateBounds;

        private bool _transitioning;
        private float _curTransitionFrameTime = _timeBetweenTransitionFrames;
        private int _transitionFrame;

        private float _curTransitionTime;

        /// <summary>
        /// Ensures the mid-transition swap happens once per SetEmotionalState call.
        /// </summary>
        private bool _swappedEmotion;
        private AIEmotionalStateType _nextEmotionalState;
        
        private bool _fadeIn;
        /// <summary>
        /// 0 makes Draw return at once; only exactly 1 lets the quiet message be drawn.
        /// </summary>
        private float _alpha;

        private bool _displayingSimpleMessage;
        private String _simpleDisplayMessage;
        /// <summary>
        /// Milliseconds a SayQuiet message is shown before the AI deactivates.
        /// </summary>
        private float _simpleDisplayTime = 3000;
        private float _curSimpleDisplayTime;


        private DialogueBox _curDialogueBox;


        private float _aiRotation;
        /// <summary>
        /// Consulted only when there is no owning player; false flips the face horizontally.
        /// </summary>
        public bool _facingLeft = true;

        /// <summary>
        /// While set, _destPosition replaces laser following until _dillyDallyTime (ms) runs down.
        /// </summary>
        private bool _absoluteDestination;
        private Vector2 _destPosition;
        private float _dillyDallyTime;

        /// <summary>
        /// Stands in for the laser point as glow source and aim reference when there is no owning
        /// player.
        /// </summary>
        public Vector2 _glowEmitPosition;

        private float _curProvideHelpfulAdviceTime;
        private float _curCheckForTargetsTime = _checkForTargetsTime;

        /// <summary>
        /// Alpha starts at 0, so the AI stays hidden until activated. The final SetEmotionalState
        /// queues AI_HAPPY as the first face.
        /// </summary>
        public AIEntity(PlayerEntity owningPlayer)
            : base(0f, 0f, 0, 0)
        {
            _owningPlayer = owningPlayer;
            _texture = ContentHandler.GetTexture(_texturePath);
            _baseSpriteBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "AI_base");
            _glowBounds = ContentHandler.GetCompiledRectangle(_textureMapPath, "smallGlow");

            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_ANGRY, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_angry"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_CONFUSED, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_confused"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_DISABLED, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_disabled"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_DISTRESSED, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_distressed"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_HAPPY, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_happy"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_JOYOUS, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_joyous"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_NORMAL, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_normal"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_SAD, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_sad"));
            _emotionalStateToBoundsDict.Add(AIEmotionalStateType.AI_PUFFY, ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_puffy"));

            _emotionalStateTransitionSprites.Add(ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_est_1"));
            _emotionalStateTransitionSprites.Add(ContentHandler.GetCompiledRectangle(_textureMapPath, "ai_est_2"));

            SetEmotionalState(AIEmotionalStateType.AI_HAPPY);
        }

        /// <summary>
        /// Moves the entity straight onto its target each frame, with no easing. In absolute mode
        /// the target is _destPosition. Otherwise it is a point 20 units past the player's laser
        /// point, along the aim angle taken between that point and a point 50 units out from the
        /// head bone along the bone's rotation. Without an owning player nothing moves here.
        /// </summary>
        private void CalculatePosition(GameTime gameTime)
        {
            if (_owningPlayer == null)
            {
                return;
            }
            // The head bone's X offset is added when the player is flipped and subtracted
            // otherwise, mirroring it across the player's position.
            int handPosBoneIndex = _owningPlayer._animationPlayer.GetBoneTransformIndex("head");
            Demina.BoneTransformation rootBone = _owningPlayer._animationPlayer.BoneTransformations[handPosBoneIndex];
            Vector2 lowerArmPos;
            if (_owningPlayer.isFlipped)
            {
                lowerArmPos = new Vector2(_owningPlayer.Pos.X + _owningPlayer._animationOffsetX + rootBone.Position.X,
                    _owningPlayer.Pos.Y + _owningPlayer._animationOffsetY + rootBone.Position.Y);
            }
            else
            {
                lowerArmPos = new Vector2(_owningPlayer.Pos.X + _owningPlayer._animationOffsetX - rootBone.Position.X,
                    _owningPlayer.Pos.Y + _owningPlayer._animationOffsetY + rootBone.Position.Y);
            }
            Vector2 normalDest;
            if (_absoluteDestination)
            {
                normalDest = _destPosition;
            }
            else
            {
                float healthArmboneAngle = rootBone.Rotation;

                Vector2 armAngle;
                Vector2 lower_arm;
                if (_owningPlayer.isFlipped)
                {
                    armAngle = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(healthArmboneAngle));
                    lower_arm = new Vector2(_owningPlayer.X + _owningPlayer._animationOffsetX + rootBone.Position.X,
                        _owningPlayer.Y + _owningPlayer._animationOffsetY + rootBone.Position.Y);
                    lower_arm = lower_arm + armAngle * 50f;
                }
                else
                {
                    armAngle = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(healthArmboneAngle));
                    lower_arm = new Vector2(_owningPlayer.X + _owningPlayer._animationOffsetX - rootBone.Position.X,
                        _owningPlayer.Y + _owningPlayer._animationOffsetY + rootBone.Position.Y);
                    lower_arm = lower_arm + armAngle * 50f;
                }
                normalDest = new Vector2(_owningPlayer._curLaserGlobalPos.X, _owningPlayer._curLaserGlobalPos.Y);

                float dest_rotation = GeomUtils.getAimAngleDeg(normalDest.X, normalDest.Y, lower_arm.X, lower_arm.Y);

                Vector2 normalDestAngle = GeomUtils.angleDegToVector(dest_rotation);

                // For example, with the laser point at (100, 50) and an aim angle whose vector is
                // (1, 0), the target becomes (120, 50).
                normalDest = normalDest + normalDestAngle * 20f;
            }

            float normalDistance = GeomUtils.distance(normalDest.X, normalDest.Y, X, Y);
            float normalSpeed = normalDistance/100f;

            double deltaTime = gameTime.ElapsedGameTime.TotalMilliseconds/1000;
            this.X = normalDest.X;
            this.Y = normalDest.Y;

            // _aiRotation is the aim angle between the new position and the head point.
            float rotation = GeomUtils.getAimAngleDeg(this.X, this.Y, lowerArmPos.X, lowerArmPos.Y);
            this._aiRotation = rotation;
        }

        /// <summary>
        /// The order matters: position first, then fade, light, transition timing, timeouts and AI.
        /// The fade step can reset the transition timer that is consumed right after it.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            CalculatePosition(gameTime);
            if (this._owningPlayer != null)
            {
                // With an owner, an active AI fades in only while the player is pointing. If it is
                // active but the player is not pointing, _fadeIn keeps its previous value, so a
                // visible AI stays visible.
                if (this._isActive)
                {
                    if (this._owningPlayer._pointingAt)
                    {
                        if (!this._fadeIn)
                        {
                            this._fadeIn = true;
                        }
                    }
                }
                else
                {
                    if (this._fadeIn)
                    {
                        this._fadeIn = false;
                    }
                }
            }
            else 
            {
                // Without an owner, the fade simply follows _isActive.
                if (this._isActive)
                {
                    if (!this._fadeIn)
                    {
                        this._fadeIn = true;
                    }
                }
                else
                {
                    if (this._fadeIn)
                    {
                        this._fadeIn = false;
                    }
                }
            }
            if (this._fadeIn)
            {
                // While alpha is changing, the transition timer is pinned at 250 ms. The
                // subtraction below then drops it under half of _transitionTime, so any pending
                // swap happens at once and the flash lasts until 250 ms after the fade ends. At 4
                // per second, a full fade from 0 to 1 takes 250 ms, about 15 frames of 16.7 ms.
                if (this._alpha < 1f)
                {
                    this._transitioning = true;
                    this._curTransitionTime = 250f;
                }
                if (this._alpha != 1f)
                {
                    this._alpha += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f * 4f;
                }
                if (this._alpha > 1f)
                {
                    this._alpha = 1f;
                }
            }
            else
            {
                if (this._alpha > 0f)
                {
                    this._transitioning = true;
                    this._curTransitionTime = 250f;
                }
                if (this._alpha != 0f)
                {
                    this._alpha -= (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f * 4f;
                }
                if (this._alpha < 0f)
                {
                    this._alpha = 0f;
                }
            }
            if (this._isActive && this._owningPlayer != null)
            {
                // The light radius scales with alpha: 2 when fully visible, 1 halfway through a
                // fade.
                this._owningPlayer._map.WuLightRadiusDynamic(this._aiCenter, 2f * this._alpha);
            }
            if (this._transitioning)
            {
                this._curTransitionTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (!this._swappedEmotion && this._curTransitionTime < _transitionTime / 2f)
                {
                    this._curEmotionalState = this._nextEmotionalState;
                    this._curEmotionalStateBounds = this._emotionalStateToBoundsDict[this._curEmotionalState];
                    this._swappedEmotion = true;
                }
                this._curTransitionFrameTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (this._curTransitionFrameTime <= 0f)
                {
                    this._curTransitionFrameTime = _timeBetweenTransitionFrames;
                    this._transitionFrame++;
                    // With two flash sprites the frame alternates 0, 1, 0, ... every 100 ms.
                    if (this._transitionFrame >= this._emotionalStateTransitionSprites.Count)
                    {
                        this._transitionFrame = 0;
                    }
                }
                if (this._curTransitionTime <= 0f)
                {
                    this._transitioning = false;
                }
            }
            if (this._displayingSimpleMessage)
            {
                this._curSimpleDisplayTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // The next Update then starts the fade-out because _isActive is false.
                if (this._curSimpleDisplayTime <= 0f)
                {
                    this._displayingSimpleMessage = false;
                    this._isActive = false;
                }
            }
            // A box closed elsewhere through IsDead deactivates the AI and drops the reference.
            if (this._curDialogueBox != null && this._curDialogueBox.IsDead)
            {
                this._isActive = false;
                this._curDialogueBox = null;
            }
            // A MoveToGlobalPosition duration of 0 or less never enters this block, so the
            // absolute destination stays in effect.
            if (this._dillyDallyTime > 0f)
            {
                this._dillyDallyTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (this._dillyDallyTime <= 0f)
                {
                    this._absoluteDestination = false;
                }
            }
            HandleAI(gameTime);
        }

        private void HandleAI(GameTime gameTime)
        {
            // Counts down in ms from 0, so ProvideHelpfulAdvice is reached on the first Update.
            this._curProvideHelpfulAdviceTime -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (this._curProvideHelpfulAdviceTime <= 0f)
            {
                ProvideHelpfulAdvice(gameTime);
            }
        }

        /// <summary>
        /// Wraps the draw in its own Begin/End pair.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            Draw(spriteBatch, screenGameFieldPosition, true);
        }
        /// <summary>
        /// Pass false only when the caller has already called Begin on spriteBatch. The alpha check
        /// comes before Begin, so a hidden AI never opens a batch.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, bool newSpritebatch)
        {
            if (this._alpha <= 0f)
            {
                return;
            }
            if (newSpritebatch)
            {
                spriteBatch.Begin();
            }
            // The center is moved 10 units left when the player is flipped and 10 units right
            // otherwise.
            _aiCenter.X = X + Width / 2;
            _aiCenter.Y = Y + Height / 2;
            if (this._owningPlayer != null)
            {
                if (this._owningPlayer.isFlipped)
                {
                    this._aiCenter.X -= 10f;
                }
                else
                {
                    this._aiCenter.X += 10f;
                }
            }
            // The angle between the glow point (laser point or _glowEmitPosition) and the center,
            // used to turn the glow sprite.
            float rotation = 0f;
            if (_owningPlayer != null)
            {
                rotation = GeomUtils.getAimAngleRad(this._owningPlayer._curLaserGlobalPos.X, this._owningPlayer._curLaserGlobalPos.Y, this._aiCenter.X, this._aiCenter.Y);
            }
            else
            {
                rotation = GeomUtils.getAimAngleRad(this._glowEmitPosition.X, this._glowEmitPosition.Y, this._aiCenter.X, this._aiCenter.Y);
            }

            // A per-frame flicker between 0.75 and 1.0, scaled by alpha; at alpha 0.5 it gives
            // 0.375 to 0.5.
            float glowAlpha = ((float)(MathUtils.random.NextDouble() * 0.25) + 0.75f) * this._alpha;

            spriteBatch.Draw(this._texture, new Vector2((float)(this._aiCenter.X - this._baseSpriteBounds.Width / 2 - screenGameFieldPosition.X), (float)(this._aiCenter.Y - this._baseSpriteBounds.Height / 2 - screenGameFieldPosition.Y)), this._baseSpriteBounds, Color.White * glowAlpha);
            Vector2 drawLocation = new Vector2(this._aiCenter.X, this._aiCenter.Y);

            SpriteEffects spriteEffects = SpriteEffects.None;
            if (this._owningPlayer != null)
            {
                if (this._owningPlayer.isFlipped)
                {
                    spriteEffects = SpriteEffects.FlipHorizontally;
                }
            }
            else
            {
                if (!this._facingLeft)
                {
                    spriteEffects = SpriteEffects.FlipHorizontally;
                }
            }

            // Only the face position is truncated to whole pixels by the int casts; the base and
            // flash sprites are not.
            spriteBatch.Draw(this._texture, new Vector2((float)(int)(drawLocation.X - this._curEmotionalStateBounds.Width / 2 - screenGameFieldPosition.X), (float)(int)(drawLocation.Y - this._curEmotionalStateBounds.Height / 2 - screenGameFieldPosition.Y)),
                this._curEmotionalStateBounds, Color.White * this._alpha, 0, new Vector2(), 1, spriteEffects, 0);
            if (this._transitioning)
            {
                // The overlay starts at half strength, peaks near the swap and fades out. For
                // example, t = 1 gives 0.5, t = 0.5 gives 0.75, t just under 0.5 gives almost 1,
                // and t = 0.25 gives 0.5.
                float t = this._curTransitionTime / _transitionTime;
                float transitionAlpha = 1f;
                if ((double)t < 0.5)
                {
                    transitionAlpha = t * 2f;
                }
                else
                {
                    transitionAlpha = 1f - t / 2f;
                }
                Rectangle transitionBounds = this._emotionalStateTransitionSprites[this._transitionFrame];
                spriteBatch.Draw(this._texture, new Vector2((float)(this._aiCenter.X - transitionBounds.Width / 2 - screenGameFieldPosition.X), (float)(this._aiCenter.Y - transitionBounds.Height / 2 - screenGameFieldPosition.Y)), 
                    transitionBounds, Color.White * (transitionAlpha * glowAlpha));
            }
            // The quiet message is centered on its measured width and placed 10 units above the
            // top of the base sprite.
            if (this._alpha >= 1f)
            {
                if (this._displayingSimpleMessage)
                {
                    String renderString = this._simpleDisplayMessage;
                    Vector2 messageSize = ContentHandler._spriteFont.MeasureString(renderString);
                    Graphics.DrawStrokedString(spriteBatch, renderString, new Vector2((float)((int)(this._aiCenter.X - messageSize.X / 2 - screenGameFieldPosition.X)), (float)((int)(this._aiCenter.Y - this._baseSpriteBounds.Height / 2 - 10f - screenGameFieldPosition.Y))), Color.Cyan * this._alpha);
                }
            }
            if (this._owningPlayer != null)
            {
                // The origin is the glow's bottom center, so the glow pivots on the laser point
                // itself.
                spriteBatch.Draw(this._texture, this._owningPlayer._curLaserGlobalPos - screenGameFieldPosition, this._glowBounds, Color.White * glowAlpha, rotation, new Vector2((float)(this._glowBounds.Width / 2), (float)this._glowBounds.Height), 1f, SpriteEffects.None, 0f);
            }
            else
            {
                spriteBatch.Draw(this._texture, this._glowEmitPosition - screenGameFieldPosition, this._glowBounds, Color.White * glowAlpha, rotation, new Vector2((float)(this._glowBounds.Width / 2), (float)this._glowBounds.Height), 1f, SpriteEffects.None, 0f);
            }
            if (newSpritebatch)
            {
                spriteBatch.End();
            }
        }
        /// <summary>
        /// Restarts the transition even when one is running; calling again before the swap replaces
        /// the pending state.
        /// </summary>
        public void SetEmotionalState(AIEmotionalStateType newEmotionalState)
        {
            this._transitioning = true;
            this._transitionFrame = 0;
            this._curTransitionFrameTime = _timeBetweenTransitionFrames;
            this._curTransitionTime = _transitionTime;
            this._swappedEmotion = false;
            this._nextEmotionalState = newEmotionalState;
        }
        /// <summary>
        /// Kills any current box, then builds a one-node dialogue, registers it with
        /// DialogueHandler and targets SpaceGame._playerEntity. Update clears the AI once that box
        /// is dead.
        /// </summary>
        public void Say(AIEmotionalStateType emotionalState, String message)
        {
            if (this._curDialogueBox != null)
            {
                this._curDialogueBox.IsDead = true;
            }
            DialogueData dialogueData = new DialogueData();
            DialogueNode dialogueNode = new DialogueNode(1, -1, message);
            dialogueData.AddNode(dialogueNode, 1);
            DialogueBox newDialogueBox = new DialogueBox(dialogueData);
            DialogueHandler.AddDialogue(newDialogueBox);
            newDialogueBox.SetTargetEntity(SpaceGame._playerEntity);
            newDialogueBox.SetPortrait(GetPortraitNameByEmotionalState(emotionalState), this._name);
            this._curDialogueBox = newDialogueBox;
            this._isActive = true;
            this.SetEmotionalState(emotionalState);
        }

        /// <summary>
        /// States without a case here, such as AI_ANGRY, AI_CONFUSED and AI_DISABLED, fall to the
        /// default, so AI_ANGRY yields "AI_normal".
        /// </summary>
        public static String GetPortraitNameByEmotionalState(AIEmotionalStateType emotionalStateType)
        {
            AIEmotionalStateType aIEmotionalStateType = emotionalStateType;
            switch (aIEmotionalStateType)
            {
                case AIEmotionalStateType.AI_NORMAL:
                    {
                        return "AI_normal";
                    }
                case AIEmotionalStateType.AI_JOYOUS:
                    {
                        return "AI_joyous";
                    }
                case AIEmotionalStateType.AI_HAPPY:
                    {
                        return "AI_happy";
                    }
                case AIEmotionalStateType.AI_SAD:
                    {
                        return "AI_sad";
                    }
                case AIEmotionalStateType.AI_DISTRESSED:
                    {
                        return "AI_distressed";
                    }
                case AIEmotionalStateType.AI_PUFFY:
                    {
                         return "AI_puffy";
                    }
                default:
                    {
                        return "AI_normal";
                    }
            }
        }
        /// <summary>
        /// Unlike the string overload, this neither registers the box with DialogueHandler nor sets
        /// its target or portrait. It only tracks the box so that its death deactivates the AI.
        /// </summary>
        public void Say(AIEmotionalStateType emotionalState, DialogueBox dialogueBox)
        {
            if (this._curDialogueBox != null)
            {
                this._curDialogueBox.IsDead = true;
            }
            this._curDialogueBox = dialogueBox;
            this._isActive = true;
            this.SetEmotionalState(emotionalState);
        }
        /// <summary>
        /// Leaves any current dialogue box alone. The text shows for 3000 ms, and only while alpha
        /// is 1.
        /// </summary>
        public void SayQuiet(AIEmotionalStateType emotionalState, String message)
        {
            this._isActive = true;
            this.SetEmotionalState(emotionalState);

            this._displayingSimpleMessage = true;
            this._simpleDisplayMessage = message;
            this._curSimpleDisplayTime = _simpleDisplayTime;
        }

        public void ProvideHelpfulAdvice(GameTime gameTime)
        {
        }

        /// <summary>
        /// Position is in global coordinates and duration in ms; for example, 2000 holds the
        /// position for 2 s before laser following resumes. This has an effect only with an owning
        /// player, because CalculatePosition returns early otherwise.
        /// </summary>
        public void MoveToGlobalPosition(Vector2 position, float duration)
        {
            this._absoluteDestination = true;
            this._destPosition = position;
            this._dillyDallyTime = duration;
        }

        /// <summary>
        /// Setting false starts the fade-out on the next Update.
        /// </summary>
        public Boolean IsActive
        {
            get
            {
                return this._isActive;
            }
            set
            {
                this._isActive = value;
            }
        }
    }
}
