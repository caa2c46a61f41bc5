/*
 * Drives the player character: a skeleton-animated entity that turns keyboard, mouse or network
 * input into movement, animation choice, aiming, held-item use and layered equipment drawing, and
 * that saves and restores itself through SQLite rows and Lidgren messages. Each frame Update reads
 * input, either local mouse and keys or networked flags, and derives movement state and eased aim,
 * arm and head angles. It then runs the base physics, picks an animation from the ground, air,
 * crouch and turn state, and updates items, equipment, mob contact and energy. Held and quick-slot
 * items swap in two steps: the Equip methods only queue an item, and Update commits it once the
 * arm has eased down to the switch angle. Drawing puts skin bones first and lets armor and
 * clothing replace or cover each part, and a held item can take over drawing the arms. Much of the
 * state is shared with global singletons: the HUD windows, the client and the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using System.Data.SQLite;
using Lidgren.Network;
using Demina;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;
using SpaceGame.Entities.HeldItems;
using SpaceGame.Entities;
using SpaceGame.Particles;
using SpaceGame.UI;
using SpaceGame.Items;
using SpaceGame.Types;
using SpaceGame.Prefabs;
using SpaceGame.Prefabs.StaticPrefabs;
using SpaceGame.Utils;
using SpaceGame.Network;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.HeldItems.Guns;
using SpaceGame.Entities.Enemies;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Entities.Items.Armor.Clothing;
using SpaceGame.Entities.Items.Weapons.Melee;
using SpaceGame.Entities.Items.Containers;
using SpaceGame.Audio;

namespace SpaceGame.Entities
{
    /// <summary>
    /// Player avatar on top of RiggedEntity. One class serves both the local player, recognised by
    /// being SpaceGame._playerEntity, and remote copies built from network messages. Many methods
    /// branch on which of the two the instance is, so a change to one path usually needs a matching
    /// look at the other.
    /// </summary>
    class PlayerEntity : RiggedEntity
    {
        public static int REQUEST_THROTTLE = 1000;

        /// <summary>
        /// Effects sprite sheet and its named-rectangle map; the constructor looks up the laser
        /// beam rectangle by name in the map, and DrawLaser draws it from the sheet.
        /// </summary>
        private static string _effectTexturePath = "SpriteSheets/EffectsSpriteSheet";
        private static string _effectTextureMapPath = "SpriteSheets/EffectsSpriteSheetMap";
        private static string _laserName = "laser";

        /// <summary>
        /// Bone names must match those in the animation files. They are passed by ref to the
        /// drawing helpers, and C# only allows a variable there, not a constant, which is why they
        /// are static fields.
        /// </summary>
        private static string _headBoneName = "head";
        private static string _backThighBoneName = "backThigh";
        private static string _backLowerLegBoneName = "backLowerleg";
        private static string _pelvisBoneName = "pelvis";
        private static string _frontThighBoneName = "frontThigh";
        private static string _frontLowerLegBoneName = "frontLowerleg";
        public static string _backUpperArmBoneName = "backUpperarm";
        public static string _backForearmBoneName = "backForearm";
        public static string _frontUpperArmBoneName = "frontUpperarm";
        public static string _frontForearmBoneName = "frontForearm";
        private static string _torsoBoneName = "torso";
        private static string _backFootBoneName = "backFoot";
        private static string _frontFootBoneName = "frontFoot";
        public static string _backHandBoneName = "backHand";
        public static string _frontHandBoneName = "frontHand";

        /// <summary>
        /// Passed as the second, blend-time argument of TransitionToAnimation throughout the class,
        /// so every blend that uses it gets 0.1.
        /// </summary>
        private const float HOLD_ANGLE_UPDATE_THRESHHOLD_DEG = 0.1f;

        /// <summary>
        /// Held items granted by other systems rather than carried in the inventory, such as the
        /// grab laser. Update keeps an equipped held item only while it is found in the inventory
        /// or in this list.
        /// </summary>
        private List<HeldItem> _derivedWeapons = new List<HeldItem>();

        /// <summary>
        /// Persisted keys; SerializeUpdate finds the player's database row by MachineName, and
        /// LastMapName is stored alongside the position.
        /// </summary>
        private string _lastMapName;
        private string _machineName = "DEFAULT";

        #region Members
        /// <summary>
        /// _hidden makes Draw return before anything is drawn; _missingHead skips the head layer in
        /// both DrawPlayer variants and is cleared again by Respawned.
        /// </summary>
        public bool _hidden = false;
        public bool _missingHead = false;

        /// <summary>
        /// Atlas lookup for the man's body parts; skin bone draws take their source rectangle and
        /// origin from it by texture name, and the compiled texture is handed to held items for
        /// their own arm drawing.
        /// </summary>
        public TextureDictionary _playerTextureDictionary;
        private Texture2D _manCompiledTexture;
        /// <summary>
        /// Energy starts full because the constructor copies _maxEnergy into it; Update then
        /// regenerates it at 2 units per second up to the maximum.
        /// </summary>
        private float _curEnergy = 0.0f;
        private float _maxEnergy = 100f;
        /// <summary>
        /// Millisecond countdowns, decremented in HandleTimers and clamped at zero.
        /// </summary>
        private int _warTime = 0;
        private int _comboFailureTime = 0;
        /// <summary>
        /// Denser row of points along the bottom edge used for stomping ants; built once in the
        /// constructor at about three points per ten pixels of width.
        /// </summary>
        private List<IntPoint> _extendedBottomPoints = new List<IntPoint>();
        /// <summary>
        /// Chunks surrounding the player's center, replaced each time EnteredChunk runs.
        /// </summary>
        private List<Chunk> _nearbyChunks = new List<Chunk>();
        private DateTime _lastEntityRequestTime = DateTime.Now;
        /// <summary>
        /// Pixel radius around the player's center inside which nearby world items are picked up
        /// while SuckingUpItems is on.
        /// </summary>
        private float _grabRange = 256f;

        /// <summary>
        /// Speed used whenever isCrouched is true; HandleState applies it after the walk or run
        /// choice so crouching always wins.
        /// </summary>
        public float CROUCH_WALK_SPEED = 0.25f;

        public Inventory _inventory = null;

        private bool _isMenuOpen = false;
        /// <summary>
        /// Toggled through SuckingUpItems; HandleSuckingItems only acts on it in the process that
        /// is running the server.
        /// </summary>
        private bool _suckingUpItems = false;
        public List<InventoryItem> _suckingItems = new List<InventoryItem>();

        /// <summary>
        /// True when the player faces against the movement Direction, which selects the backward
        /// walk, run and crouch-walk animations. HandleRealPlayer or HandleRemotePlayer recompute
        /// it from scratch each frame.
        /// </summary>
        public bool _turned = false;
        /// <summary>
        /// Angles in radians. Each rotation eases every frame toward its _dest counterpart: point
        /// rotation follows the aim, hold rotation follows point rotation except while a held item
        /// swap is pending, and head rotation follows a clamped aim.
        /// </summary>
        private float _holdRotation = 0f;
        private float _headRotation = 0f;
        private float _destHoldRotation = 0f;
        private float _pointRotation = 0f;
        private float _destPointRotation = 0f;
        private float _overrideDestHoldRotation = 0f;
        public Vector2 _curLaserGlobalPos = new Vector2(0, 0);
        private float _destHeadRotation = 0f;
        /// <summary>
        /// Bones that GetBoneAtPoint never reports as hit; the constructor fills it with the six
        /// arm bones.
        /// </summary>
        private List<string> _excludeBones = new List<string>();

        /// <summary>
        /// Jump takeoff state: on the first rising frame after landing, a leap or jumpBegin
        /// animation starts and _jumpTimer counts up to _jumpTimeout (150 ms) before the airborne
        /// jump pose replaces it.
        /// </summary>
        private bool _doJumpTimer = false;
        private int _jumpTimer = 0;
        private int _jumpTimeout = 150;
        private bool _landed = false;
        /// <summary>
        /// Velocity captured right after the physics step in Update; Collided reads it on a later
        /// call to grade how hard a landing was.
        /// </summary>
        private Vector2 _lastVelocity;
        /// <summary>
        /// When true, the constructor lowers walk and run speeds to 3 and 6, and Update zeroes
        /// horizontal velocity every frame.
        /// </summary>
        private bool _onADime = false;

        /// <summary>
        /// Downward landing speeds, checked from the highest: above 25 faceplants, above 17 lands
        /// hard, above 13 plays the normal land, anything lower only plays a footstep. The freefall
        /// animation also needs more than 25 with open space below.
        /// </summary>
        private float _veryHeavyFallVelocityCutoff = 25f;
        private float _heavyFallVelocityCutoff = 17f;
        private float _mediumFallVelocityCutoff = 13f;
        private float _freefallVelocityCutoff = 25f;

        public bool _refreshStaticLightingNextUpdate = false;

        private Texture2D _effectsTexture;

        private bool _isDisplayingAIThisFrame = true;

        #region Equipment
        /// <summary>
        /// Equipped armor and clothing, one field per slot, null when empty. Some armor slots feed
        /// CalculateDamageReduction and the per-frame UpdateEquipped calls, and each slot replaces
        /// or covers a skin layer when drawing.
        /// </summary>
        public HelmetArmor _equippedHelmet = null;
        public TorsoArmor _equippedTorso = null;
        public LegArmor _equippedLeg = null;
        public BootArmor _equippedBoot = null;
        public GloveArmor _equippedGlove = null;
        public ArmArmor _equippedArms = null;
        public BackArmor _equippedBack = null;
        public HatClothing _equippedHat = null;
        public ShirtClothing _equippedShirt = null;
        public PantsClothing _equippedPants = null;
        public ShoesClothing _equippedShoes = null;
        public BeltClothing _equippedBelt = null;
        #endregion

        /// <summary>
        /// Names of body-part textures in the man texture dictionary; the upper arm and head names
        /// are used to look up bounds in the aim calculations.
        /// </summary>
        public string _upperarmTextureName = "man_upperarm";
        public string _forearmTextureName = "man_forearm";
        public string _handTextureName = "man_hand";
        public string _headTextureName = "man_head";

        #region Skin / Color Fields
        /// <summary>
        /// Skin and hair texture names are assembled from a base, a color component and a variation
        /// component by the Compile methods. A null hair or facial hair variation makes the
        /// compiled name null, which DrawBone treats as draw nothing.
        /// </summary>
        private string _curHeadTextureName;
        private string _curHeadTextureName_base = "male_head";
        private string _curHeadTextureName_colorComponent;
        public string _curHeadTextureName_variationComponent = "var_0";
        private string _curHairTextureName;
        private string _curHairTextureName_base = "hair_male";
        private string _curHairTextureName_colorComponent;
        public string _curHairTextureName_variationComponent = "short";
        private string _curFacialHairTextureName;
        private string _curFacialHairTextureName_base = "facialhair_male";
        public string _curFacialHairTextureName_variationComponent = "borland";
        private string _curTorsoTextureName;
        private string _curPelvisTextureName;
        private string _curUpperarmTextureName;
        private string _curForearmTextureName;
        private string _curThighTextureName;
        private string _curLowerlegTextureName;
        private string _curFootTextureName;
        private string _curHandTextureName;
        private SkinColor _curSkinColor = SkinColor.FAIR;
        private HairColor _curHairColor = HairColor.BROWN;
        #endregion

        /// <summary>
        /// Static prefab id of the respawner the player is bound to. -1 means none, which makes
        /// Respawned fall back to the map spawn point.
        /// </summary>
        int _respawnId = -1;

        NetConnection _netConnection;

        /// <summary>
        /// Input flags. For the local player they are set by input handling; for remote players
        /// they come from NetworkDeserializeInputState. HandleState reads them the same way for
        /// both.
        /// </summary>
        private bool _holdingCrouch = false;
        private bool _holdingRun = false;
        private bool _holdingDown = false;
        private bool _leftMouseDown = false;
        private bool _rightMouseDown = false;
        private bool _middleMouseDown = false;
        private bool _isSitting = false;
        /// <summary>
        /// Seat linked by Sit and unlinked by Stand; while linked, the seat also points back at the
        /// player through EntitySittingOnMe.
        /// </summary>
        Entity _entitySittingOn = null;

        int _playerId = -1;

        //Holds the id of the player local to this game instance.  If there is a remote server, 
        //all clients have the same PlayerID but each has a unique LocalPlayerID.
        //If there is no remote server and this player instance is a client and a server, they have the same PlayerID and LocalPlayerId
        int _localPlayerId = -1;

        /// <summary>
        /// Mouse position in world pixels. For the local player Update recomputes it from the
        /// camera and the screen mouse each frame. The _last pair is the position most recently
        /// sent by SendMousePositionIfChanged.
        /// </summary>
        private int _globalMouseX;
        private int _globalMouseY;
        private int _lastMouseX = 0;
        private int _lastMouseY = 0;

        /// <summary>
        /// Which half of the screen the mouse is on for the local player, or the networked value
        /// for a remote one; comparing old and new values detects a side switch.
        /// </summary>
        private bool _facingLeft = false;

        #endregion

        #region Properties
        #region Look Rotations
        /// <summary>
        /// Intervals used by HandleNetwork: spatial state at least every 1000 ms, mouse position at
        /// most every 200 ms. The _cur fields accumulate elapsed milliseconds toward them.
        /// </summary>
        int NETWORK_SPATIAL_UPDATE_TIME = 1000; //ms
        int NETWORK_LOOK_UPDATE_TIME = 200; //ms
        private int _curNetworkSpatialUpdateTime;
        private int _curNetworkLookUpdateTime;

        /// <summary>
        /// Easing speeds in degrees per second, scaled by the remaining share of a full turn.
        /// Switching items uses the faster 5000 so the arm drops quickly; normal aiming uses 2000.
        /// </summary>
        private readonly float HOLD_ROTATION_SPEED_SWITCH = 5000f;
        private readonly float HOLD_ROTATION_SPEED_POINT = 2000f;
        /// <summary>
        /// Current arm easing speed; HandleRotation and CalculateDestHoldRotation set it to one of
        /// the two constants above.
        /// </summary>
        private float _holdRotationSpeedDeg = 0f;
        private float _headRotationSpeedDeg = 2500f;

        public bool _scanning = false;
        public float _curLaserRot = 0f;
        /// <summary>
        /// Name of the forearm bone the laser origin is measured from, both in the body rig and in
        /// held-item hold animations.
        /// </summary>
        string armBone = "frontForearm";
        /// <summary>
        /// Targets the beam is drawn to. Entries at Vector2.Zero count as having no position and
        /// are skipped both when averaging the aim and when drawing.
        /// </summary>
        public List<LaserTarget> _laserGlobalTargets = new List<LaserTarget>();
        /// <summary>
        /// Source rectangles in the inventory sheet for the wrist tool sprite drawn at the laser
        /// origin. The one picked by the last laser color drawn is kept in _lastLaserBounds.
        /// </summary>
        private Rectangle _blueLaserBounds;
        private Rectangle _redLaserBounds;
        private Rectangle _greenLaserBounds;
        private Rectangle _yellowLaserBounds;
        private Rectangle _lastLaserBounds;
        /// <summary>
        /// Laser turn rate in radians per second: 4 × 4 = 16.
        /// </summary>
        private float _laserRotPerSecondRad = 4f * 4f;
        private Texture2D _itemTexture;
        /// <summary>
        /// Static, so every player instance shares the single laser rectangle read and trimmed by
        /// the most recent constructor call.
        /// </summary>
        private static Rectangle _laserBounds;
        /// <summary>
        /// Hold angle in degrees the arm is lowered to while a held item swap is pending. Update
        /// commits the swap once the arm is within 0.1 degrees of its default, also 70 degrees.
        /// </summary>
        private readonly float SWITCH_HELD_ITEM_DESTINATION = 70f;
        #endregion

        /// <summary>
        /// Helper AI bound to this player. While it is active it sets the laser angle toward its
        /// own center and forces the blue wrist tool sprite.
        /// </summary>
        AIEntity _aiEntity;

        #region Draw
        /// <summary>
        /// Static and reassigned by every constructor, so all players take their skin, hair and
        /// face textures from whichever idle instance was loaded last.
        /// </summary>
        public static Animation _defaultAnimation;
        #endregion

        #region Events
        /// <summary>
        /// While true, Update skips its movement-driven animation choice and HandleState skips
        /// jumping, speed and crouch handling. It is cleared when an animation reports completion,
        /// or by Unexploded.
        /// </summary>
        public bool _playingOverrideAnimation = false;
        /// <summary>
        /// Per-frame flags. _wasInAir is set after physics so a later Collided can recognise a
        /// landing. _justFlipped marks a facing change this frame. _switchedSides marks the mouse
        /// crossing the screen center, which resets the eased angles to zero.
        /// </summary>
        bool _wasInAir = false;
        bool _justFlipped = false;
        bool _switchedSides = false;
        List<Entity> _standOnExclusions = new List<Entity>();
        #endregion


        #region Player Look Rotation

        public Vector2 _absoluteNetPosition = new Vector2(0f, 0f);
        /// <summary>
        /// Copied from Pos at the end of every Update.
        /// </summary>
        Vector2 _lastPosition = new Vector2(0f, 0f);

        #endregion
        /// <summary>
        /// Lerp factor for smoothing a networked player's drawn position. It grows by elapsed
        /// milliseconds / 100 each frame and resets to zero once the gap closes or it reaches 1.
        /// </summary>
        double amount = 0;
        #endregion

        /// <summary>
        /// Written by CalculateLaserGlobalRot.
        /// </summary>
        public bool _pointingAt;
        public GrabLaser _grabLaser;

        #region Held Items
        /// <summary>
        /// Active and queued held items. The Equip methods only set the _next fields; Update
        /// commits them once the arm reaches the switch angle, so code reading _heldItem sees the
        /// old item for a few frames.
        /// </summary>
        HeldItem _heldItem = null;
        HeldItem _nextHeldItem = null;
        public HeldItem _quickSlotHeldItem = null; //The item equipped in the quick slot immediately available to player
        public HeldItem _nextQuickSlotHeldItem = null; //the next item to be equipped into the quickslot
        /// <summary>
        /// Set from the mouse buttons in HandleState, and only while an item is held.
        /// </summary>
        public bool _attacking = false;
        public bool _attackingAlternate = false;
        /// <summary>
        /// Quick-slot items this player may use; HandleQuickSlots picks at most one of them each
        /// frame.
        /// </summary>
        List<HeldItem> _activeQuickSlotHeldItems = new List<HeldItem>();
        #endregion

        /// <summary>
        /// Builds a player at the given position and size; the deserializers use 37 × 112. It loads
        /// every animation into the rig, builds the stomp points, loads the laser and wrist tool
        /// sprites, registers particle emit bones and applies the default skin and hair colors.
        /// </summary>
        public PlayerEntity(float x, float y, int width, int height)
            : base(x, y, width, height)
        {
            _aiEntity = new AIEntity(this);

            // Arm bones are kept out of bone hit detection.
            _excludeBones.Add("frontUpperarm");
            _excludeBones.Add("frontForearm");
            _excludeBones.Add("frontHand");
            _excludeBones.Add("backUpperarm");
            _excludeBones.Add("backForearm");
            _excludeBones.Add("backHand");

            // Inventory window placed 20 pixels from the left and 284 + 20 pixels above the bottom
            // of the screen.
            _inventory = new Inventory(this, 20, SpaceGame.SCREEN_HEIGHT - 284 - 20);
            Name = "Player";
            Owner = this;

            _playerTextureDictionary = ContentHandler.getTextureDictionary("Animations/Man/_manDict");
            _manCompiledTexture = ContentHandler.GetTexture("Animations/Man/_manCompiled");

            // The idle instance is also kept in the static _defaultAnimation because
            // DrawDefaultBone and DrawBone take their texture sheets from it.
            _defaultAnimation = ContentHandler.LoadNewAnimationInstance("Animations/Man/_manIdle-CorrectedOrigin");
            AddAnimation("idle", _defaultAnimation);
            AddAnimation("walk", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manWalk-WIP"));
            AddAnimation("run", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manRun"));
            AddAnimation("runBack", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manBackpedalRun2"));
            AddAnimation("walkBack", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manBackpedal"));
            AddAnimation("jump", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manJump-SingleFrame"));
            AddAnimation("fall", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manJump-SingleFrame"));
            AddAnimation("leap", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manLeap"));
            AddAnimation("jumpBegin", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manJumpBegin"));
            AddAnimation("crouchWalk", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manCrouchWalk_WIP"));
            AddAnimation("crouchWalkBack", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manCrouchWalkBack"));
            AddAnimation("crouch", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manCrouch_WIP"));
            AddAnimation("die", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manDie"));
            AddAnimation("stairstep", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manStairstep"));
            AddAnimation("land", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manLand_WIP"));
            AddAnimation("landHard", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manLandHard_WIP"));
            AddAnimation("sit", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manSit2"));
            AddAnimation("turn", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manTurn"));
            AddAnimation("stop", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manStop"));
            AddAnimation("freefall", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manFreeFall"));
            AddAnimation("faceplant", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manFaceplant"));
            AddAnimation("standUp", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manGetUp"));
            AddAnimation("lookUp", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manLookUp"));
            AddAnimation("lookDown", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manLookDown"));
            AddAnimation("manAttackUp", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manAttackUp"));
            AddAnimation("manAttackDown", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manAttackDown"));
            AddAnimation("manAttackFwd", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manAttackFwd"));
            AddAnimation("manCrouchAttack", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manCrouchAttack_WIP"));
            AddAnimation("dance", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manDance"));
            AddAnimation("rockOut", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manRockOut"));
            AddAnimation("bow", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manBow"));
            AddAnimation("salute", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manSalute"));
            AddAnimation("respawnerStepUp", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manRespawnerStepUp"));
            AddAnimation("respawnerStepDown", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manRespawnerStepDown"));
            AddAnimation("jetpackThrust", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manJetpackThrust"));
            AddAnimation("getInBed", ContentHandler.LoadNewAnimationInstance("Animations/Man/man_GetInBed"));
            AddAnimation("getOutBed", ContentHandler.LoadNewAnimationInstance("Animations/Man/man_GetOutOfBed"));
            AddAnimation("inBed", ContentHandler.LoadNewAnimationInstance("Animations/Man/man_Sleep"));
            AddAnimation("blowBack", ContentHandler.LoadNewAnimationInstance("Animations/Man/_manExplosionBlowback"));
            // The rig starts in idle; the bone lookups further down read this animation's first
            // keyframe, so this call has to come before them.
            StartAnimation("idle");

            // Pixel offset from the entity's top-left corner to the rig origin. It is added in
            // every conversion between bone space and world or screen space.
            _animationOffsetX = 20;
            _animationOffsetY = 29;
            _curEnergy = _maxEnergy;

            // Only applies when _onADime starts out true.
            if (_onADime)
            {
                WALK_SPEED = 3f;
                RUN_SPEED = 6f;
            }

            //build a denser row of points along the bottom of the player for stomping on mobs
            IntPoint leftMostPoint = new IntPoint(int.MaxValue, int.MaxValue);
            IntPoint rightMostPoint = new IntPoint(int.MinValue, int.MinValue);
            // Finds the leftmost and rightmost bottom collision points. Only the leftmost point's
            // Y is used later; every new point shares it.
            foreach (IntPoint point in getBottomPoints())
            {
                if (point.X < leftMostPoint.X)
                {
                    leftMostPoint = point;
                }
                if (point.X > rightMostPoint.X)
                {
                    rightMostPoint = point;
                }
            }

            // Returning here skips all the remaining setup, including EyeOffset, the laser and
            // wrist tool sprites, the emit bones and the skin and hair colors.
            int bottomWidth = rightMostPoint.X - leftMostPoint.X;
            if (bottomWidth > 200)
            {
                Console.WriteLine("TOO BIG OF A DISTANCE BETWEEN BOTTOM POINTS");
                return;
            }

            // Example: a 27-pixel bottom gives numPoints = (int)(3 × 2.7) = 8 and spacing =
            // (int)(27 / 8) = 3, so points sit at left + 0, 3, … 21. Truncating the spacing can
            // leave the last point short of the right edge.
            int pointsPerTenPixels = 3;
            int numPoints = (int)(pointsPerTenPixels * (bottomWidth / 10f));
            int pointSpacing = (int)((float)bottomWidth / (float)numPoints);
            for (int i = 0; i < numPoints; i++)
            {
                _extendedBottomPoints.Add(new IntPoint(leftMostPoint.X + i * pointSpacing, leftMostPoint.Y));
            }

            // The eye sits at the horizontal center, 50 pixels above the vertical center. For 37 ×
            // 112 that is (18, 6), because of integer division.
            EyeOffset = new Vector2((float)(width / 2), (float)(height / 2 - 50));

            _itemTexture = ContentHandler.GetTexture("SpriteSheets/InventorySpriteSheet");
            _blueLaserBounds = ContentHandler.GetItemTextureBounds("wrist_tool");
            _redLaserBounds = ContentHandler.GetItemTextureBounds("meg_digger");
            // Green shares the wrist tool rectangle with blue. Red is the rectangle shown before
            // any laser color has been drawn.
            _greenLaserBounds = ContentHandler.GetItemTextureBounds("wrist_tool");
            _yellowLaserBounds = ContentHandler.GetItemTextureBounds("meg_light");
            _lastLaserBounds = _redLaserBounds;

            _effectsTexture = ContentHandler.GetTexture(_effectTexturePath);
            _laserBounds = ContentHandler.GetCompiledRectangle(_effectTextureMapPath, _laserName);
            // Trims one pixel row off the top and off the bottom of the laser sprite rectangle.
            _laserBounds.Y = _laserBounds.Y + 1;
            _laserBounds.Height = _laserBounds.Height - 2;

            // The head, torso and back lower leg bone indices are registered as particle emit
            // points, looked up in the idle animation's first keyframe.
            int boneIndex = _animationPlayer.GetBoneTransformIndex(_headBoneName);
            Bone emitBone = _animationPlayer.animations[_animationPlayer.CurrentAnimation].Keyframes[0].Bones[boneIndex];
            _particleEmitBoneIDs.Add(boneIndex);

            boneIndex = _animationPlayer.GetBoneTransformIndex("torso");
            emitBone = _animationPlayer.animations[_animationPlayer.CurrentAnimation].Keyframes[0].Bones[boneIndex];
            _particleEmitBoneIDs.Add(boneIndex);

            boneIndex = _animationPlayer.GetBoneTransformIndex("backLowerleg");
            emitBone = _animationPlayer.animations[_animationPlayer.CurrentAnimation].Keyframes[0].Bones[boneIndex];
            _particleEmitBoneIDs.Add(boneIndex);

            // Sets every skin part name and the hair color. Each setter recompiles the head or
            // hair names from the current components, so the defaults yield complete names.
            SetSkinColor(SkinColor.FAIR);
            SetHairColor(HairColor.BROWN);
        }

        /// <summary>
        /// Recomputes total defense from the helmet, torso, leg, boot, arm and glove slots; back
        /// armor and clothing add nothing. EquipArmor and UnequipSlot call it after every change.
        /// </summary>
        public void CalculateDamageReduction()
        {
            _damageReduction = 0;

            if (_equippedHelmet != null)
            {
                _damageReduction += _equippedHelmet.Defense;
            }

            if (_equippedTorso != null)
            {
                _damageReduction += _equippedTorso.Defense;
            }

            if (_equippedLeg != null)
            {
                _damageReduction += _equippedLeg.Defense;
            }

            if (_equippedBoot != null)
            {
                _damageReduction += _equippedBoot.Defense;
            }

            if (_equippedArms != null)
            {
                _damageReduction += _equippedArms.Defense;
            }

            if (_equippedGlove != null)
            {
                _damageReduction += _equippedGlove.Defense;
            }
        }

        /// <summary>
        /// Sets Direction away from the explosion and isFlipped to match: a blast to the right of
        /// the center gives Direction -1 with isFlipped false. A blast exactly at the center X
        /// changes nothing.
        /// </summary>
        public void Exploded(Vector2 explosionPoint)
        {
            if (explosionPoint.X > this.CurGlobalCenter.X)
            {
                this.Direction = -1;
                this.isFlipped = false;
            }
            else if (explosionPoint.X < this.CurGlobalCenter.X)
            {
                this.Direction = 1;
                this.isFlipped = true;
            }
        }

        /// <summary>
        /// Ends the override animation state so the movement-driven animation choice in Update
        /// resumes.
        /// </summary>
        public void Unexploded()
        {
            _playingOverrideAnimation = false;
        }

        /// <summary>
        /// Handles trigger strings embedded in animation keyframes. animationComplete moves a
        /// finished standUp to idle and ends any override animation, except during blowBack. step
        /// plays a footstep and kicks up grass particles while running.
        /// </summary>
        protected override void KeyframeTriggerEvent(object sender, KeyframeTriggerEventArgs e)
        {
            base.KeyframeTriggerEvent(sender, e);

            if (e.TriggerString == "animationComplete")
            {
                // The blow-back animation keeps its override state until Unexploded clears it.
                if (_animationPlayer.CurrentAnimation != "blowBack")
                {
                    if (_animationPlayer.CurrentAnimation == "standUp")
                    {
                        _animationPlayer.TransitionToAnimation("idle", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                    }

                    if (_playingOverrideAnimation == true)
                    {
                        Console.WriteLine("End Stand");
                        _playingOverrideAnimation = false;
                    }
                }
            }

            if (e.TriggerString == "step")
            {
                // Samples the point 5 pixels below the bottom center, the same point
                // GetTileStandingOn uses.
                Vector2 bottomOfMe = new Vector2(this.X + this.Width / 2, this.Y + this.Height + 5);
                Tile tileStandingOn = this.GetTileStandingOn();
                if (tileStandingOn != null)
                {
                    if (tileStandingOn.CoveringType == CoveringType.GRASS && this.isRunning)
                    {
                        // Grass particles spawn 15 pixels ahead of the center in the movement
                        // direction and 5 pixels up.
                        if (this.Direction == 1){
                            ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/grass_kickup").Trigger(new Vector2(bottomOfMe.X + 15f, bottomOfMe.Y - 5f));
                        }
                        else{
                            ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/grass_kickup").Trigger(new Vector2(bottomOfMe.X - 15f, bottomOfMe.Y - 5f));
                        }
                    }
                }

                // The footstep sound is played even when no tile was found, in which case PlayStep
                // receives null.
                AudioHandler.PlayStep(this, tileStandingOn);
            }
        }

        /// <summary>
        /// Returns the tile at the point 5 pixels below the bottom center; callers in this class
        /// null-check the result.
        /// </summary>
        private Tile GetTileStandingOn()
        {
            Vector2 bottomOfMe = new Vector2(this.X + this.Width / 2, this.Y + this.Height + 5);
            IntPoint tileLocAtPoint = this._map.GetTileLocAtPoint(bottomOfMe.X, bottomOfMe.Y);
            Tile tile = this._map.GetTileUnsafe(tileLocAtPoint.X, tileLocAtPoint.Y);

            return tile;
        }

        /// <summary>
        /// Fills an INSERT for a new players row. Position, machine name, map and appearance
        /// strings are parameters. Health and energy are written as the literal 100, and the
        /// respawn id and the two color enums are concatenated in as integers. The trailing SELECT
        /// last_insert_rowid() makes the command return the new row id.
        /// </summary>
        public void SerializeInsert(SQLiteCommand cmd)
        {
            cmd.CommandText = "INSERT INTO players (MachineName,LastMapName,LastX,LastY,LastHealth,LastEnergy,RespawnID,InventoryData,EquipmentData,MEGGUMPData,CraftingGUMPData,BuildGUMPData,PlayerFace,PlayerHair,PlayerFacialHair,SkinColor,HairColor) VALUES (@machineName,@lastMapName,@lastX,@lastY," + 100 + "," + 100 + "," + this.RespawnID + ",@iData,@eData,@mData,@cData,@bData,@playerFace,@playerHair,@playerFacialHair," + (int)_curSkinColor + "," + (int)_curHairColor + "); SELECT last_insert_rowid();";
            // Null strings are stored as empty strings; DeSerialize turns empty hair and facial
            // hair back into null.
            cmd.Parameters.AddWithValue("@machineName", this.MachineName ?? "");
            cmd.Parameters.AddWithValue("@lastMapName", this.LastMapName ?? "");
            cmd.Parameters.AddWithValue("@lastX", this.X);
            cmd.Parameters.AddWithValue("@lastY", this.Y);
            cmd.Parameters.AddWithValue("@playerFace", _curHeadTextureName_variationComponent ?? "");
            cmd.Parameters.AddWithValue("@playerHair", _curHairTextureName_variationComponent ?? "");
            cmd.Parameters.AddWithValue("@playerFacialHair", _curFacialHairTextureName_variationComponent ?? "");

            // Each blob comes from one of the Serialize ByteArray methods. The MEG, crafting and
            // build blobs are read from the HUD windows, not from this entity.
            byte[] inventoryData = SerializeInventoryByteArray();
            byte[] equipmentData = SerializeEquipmentByteArray();
            byte[] megGumpData = SerializeMEGGUMPByteArray();
            byte[] craftingGumpData = SerializeCraftingGUMPByteArray();
            byte[] buildGumpData = SerializeBuildGUMPByteArray();

            cmd.Parameters.AddWithValue("@iData", inventoryData);
            cmd.Parameters.AddWithValue("@eData", equipmentData);
            cmd.Parameters.AddWithValue("@mData", megGumpData);
            cmd.Parameters.AddWithValue("@cData", craftingGumpData);
            cmd.Parameters.AddWithValue("@bData", buildGumpData);
        }

        /// <summary>
        /// Fills an UPDATE keyed on MachineName. Unlike the insert it stores the current health and
        /// energy, and it leaves the face, hair and color columns as they were.
        /// </summary>
        public void SerializeUpdate(SQLiteCommand cmd)
        {
            cmd.CommandText = "UPDATE players SET LastMapName=@lastMapName, LastX=@lastX, LastY=@lastY, LastHealth=@lastHealth, LastEnergy=@lastEnergy, InventoryData=@iData, EquipmentData=@eData, MEGGumpData=@mData, CraftingGUMPData=@cData, BuildGUMPData=@bData, RespawnID=" + this.RespawnID + " WHERE MachineName=@machineName;";
            cmd.Parameters.AddWithValue("@lastMapName", this.LastMapName ?? "");
            cmd.Parameters.AddWithValue("@lastX", this.X);
            cmd.Parameters.AddWithValue("@lastY", this.Y);
            cmd.Parameters.AddWithValue("@lastHealth", this.Health);
            cmd.Parameters.AddWithValue("@lastEnergy", this.Energy);
            cmd.Parameters.AddWithValue("@machineName", this.MachineName ?? "");

            byte[] inventoryData = SerializeInventoryByteArray();
            byte[] equipmentData = SerializeEquipmentByteArray();
            byte[] megGumpData = SerializeMEGGUMPByteArray();
            byte[] craftingGumpData = SerializeCraftingGUMPByteArray();
            byte[] buildGumpData = SerializeBuildGUMPByteArray();

            cmd.Parameters.AddWithValue("@iData", inventoryData);
            cmd.Parameters.AddWithValue("@eData", equipmentData);
            cmd.Parameters.AddWithValue("@mData", megGumpData);
            cmd.Parameters.AddWithValue("@cData", craftingGumpData);
            cmd.Parameters.AddWithValue("@bData", buildGumpData);
        }

        /// <summary>
        /// Builds a player from one players row. Numbers are converted with the en-US culture so
        /// decimal points parse the same whatever the machine's locale. GUMP blobs that cannot be
        /// read become empty arrays. Appearance is applied after every blob has been loaded.
        /// </summary>
        public static PlayerEntity DeSerialize(SQLiteDataReader reader)
        {
            Console.WriteLine("DESERIALIZE");

            int id = Convert.ToInt32(reader["ID"]);
            string lastMapName = Convert.ToString(reader["LastMapName"]);
            float lastX = Convert.ToSingle(reader["LastX"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float lastY = Convert.ToSingle(reader["LastY"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float lastHealth = Convert.ToSingle(reader["LastHealth"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            float lastEnergy = Convert.ToSingle(reader["LastEnergy"], System.Globalization.CultureInfo.GetCultureInfo("en-US"));
            byte[] inventoryData = (byte[])reader.GetValue(reader.GetOrdinal("InventoryData"));
            byte[] equipmentData = (byte[])reader.GetValue(reader.GetOrdinal("EquipmentData"));
            // A missing column or a value that is not a blob makes GetOrdinal or the cast throw.
            // The catch substitutes an empty array, which each GUMP reader then handles without
            // loading any item.
            byte[] megGUMPData;
            try
            {
                megGUMPData = (byte[])reader.GetValue(reader.GetOrdinal("MEGGUMPData"));
            }
            catch (Exception)
            {
                megGUMPData = new byte[0];
            }
            byte[] craftingGUMPData;
            try
            {
                craftingGUMPData = (byte[])reader.GetValue(reader.GetOrdinal("CraftingGUMPData"));
            }
            catch (Exception)
            {
                craftingGUMPData = new byte[0];
            }
            byte[] buildGUMPData;
            try
            {
                buildGUMPData = (byte[])reader.GetValue(reader.GetOrdinal("BuildGUMPData"));
            }
            catch (Exception)
            {
                buildGUMPData = new byte[0];
            }
            string machineName = Convert.ToString(reader["MachineName"]);
            string playerFace = Convert.ToString(reader["PlayerFace"]);
            string playerHair = Convert.ToString(reader["PlayerHair"]);
            string playerFacialHair = Convert.ToString(reader["PlayerFacialHair"]);
            SkinColor skinColor = (SkinColor)(Convert.ToInt32(reader["SkinColor"]));
            HairColor hairColor = (HairColor)(Convert.ToInt32(reader["HairColor"]));
            int respawnId = Convert.ToInt32(reader["RespawnID"]);

            // Empty strings stored for null variations become null again, so
            // CompileHairTextureName yields a null name and no hair is drawn.
            if (playerHair == "")
            {
                playerHair = null;
            }

            if (playerFacialHair == "")
            {
                playerFacialHair = null;
            }

            // Same 37 × 112 size as network-built players; the constructor does all animation and
            // texture loading before the stored state is applied.
            PlayerEntity player = new PlayerEntity(lastX, lastY, 37, 112);
            player.LastMapName = lastMapName;
            // Both ids take the database row id.
            player.PlayerId = id;
            player.LocalPlayerId = id;
            player.RespawnID = respawnId;
            player.Health = lastHealth;
            player.Energy = lastEnergy;
            player.MachineName = machineName;
            // Equipment is read after the inventory and re-equipped through ArmorItem.Use. The
            // color setters run last and recompile every texture name, so the final names combine
            // the stored variations with the stored colors.
            player.DeSerializeInventoryByteArray(inventoryData);
            player.DeSerializeEquipmentByteArray(equipmentData);
            player.DeSerializeMEGGUMPByteArray(megGUMPData);
            player.DeSerializeCraftingGUMPByteArray(craftingGUMPData);
            player.DeSerializeBuildGUMPByteArray(buildGUMPData);
            player.SetFaceVariation(playerFace);
            player.SetHairVariation(playerHair);
            player.SetFacialHairVariation(playerFacialHair);
            player.SetSkinColor(skinColor);
            player.SetHairColor(hairColor);

            return player;
        }

        /// <summary>
        /// Layout: an Int32 item count, then each item's own binary form in inventory order.
        /// DeSerializeInventoryByteArray reads it back in the same order.
        /// </summary>
        private byte[] SerializeInventoryByteArray()
        {
            MemoryStream memoryStream = new MemoryStream();

            using (BinaryWriter binWriter = new BinaryWriter(memoryStream))
            {
                binWriter.Write(_inventory.Contents.Count);
                foreach (InventoryItem item in _inventory.Contents)
                {
                    item.SerializeBinWriter(binWriter);
                }
            }

            // MemoryStream.ToArray still works after the writer has disposed the stream, which is
            // why the bytes are taken after the using block.
            byte[] returnArray = memoryStream.ToArray();

            return returnArray;
        }

        /// <summary>
        /// Reads the count, then that many items, adding each with AddItemClean. A truncated blob
        /// makes BinaryReader throw part way through, with earlier items already added.
        /// </summary>
        private void DeSerializeInventoryByteArray(byte[] byteArray)
        {
            using (MemoryStream memoryStream = new MemoryStream(byteArray))
            {
                using (BinaryReader binReader = new BinaryReader(memoryStream))
                {
                    int numItems = binReader.ReadInt32();

                    for (int i = 0; i < numItems; i++)
                    {
                        InventoryItem item = InventoryItem.DeSerializeBinReader(binReader);
                        _inventory.AddItemClean(item);
                    }
                }
            }
        }

        /// <summary>
        /// Comma-joined text form of the inventory: each item appends itself to the builder, and
        /// commas go between items but not after the last one.
        /// </summary>
        private string SerializeInventory()
        {
            StringBuilder sb = new StringBuilder();

            int c = _inventory.Contents.Count();
            for (int i = 0; i < c; i++)
            {
                sb = _inventory.Contents[i].SerializeStringBuilder(sb);
                if (i != c - 1)
                {
                    sb.Append(",");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// sequential deserialization of each Item in the inventory.
        /// </summary>
        /// <param name="inventoryItemsData"></param>
        private void DeSerializeInventory(string inventoryItemsData)
        {
            // String.Split turns an empty string into one empty element, which is still passed to
            // DeSerializeString.
            string[] itemsSplit = inventoryItemsData.Split(',');

            for (int i = 0; i < itemsSplit.Length; i++)
            {
                string itemStr = itemsSplit[i];
                InventoryItem item = InventoryItem.DeSerializeString(itemStr);
                _inventory.AddItemClean(item);
            }
        }

        /// <summary>
        /// doesnt include hand!!  that happens in the main inventory because it is a held item.  We can change this if we want them to have to inventory their hand item
        /// </summary>
        /// <returns></returns>
        private byte[] SerializeEquipmentByteArray()
        {
            MemoryStream memoryStream = new MemoryStream();

            using (BinaryWriter binWriter = new BinaryWriter(memoryStream))
            {
                // Only occupied slots are written, each as an Int32 slot id followed by the item,
                // with no count in front; the reader therefore loops until the stream runs out.
                SerializeEquipSlot(binWriter, EquipSlot.HELMET);
                SerializeEquipSlot(binWriter, EquipSlot.TORSO);
                SerializeEquipSlot(binWriter, EquipSlot.LEG);
                SerializeEquipSlot(binWriter, EquipSlot.BOOT);
                SerializeEquipSlot(binWriter, EquipSlot.GLOVE);
                SerializeEquipSlot(binWriter, EquipSlot.ARM);
                SerializeEquipSlot(binWriter, EquipSlot.HAT);
                SerializeEquipSlot(binWriter, EquipSlot.SHIRT);
                SerializeEquipSlot(binWriter, EquipSlot.PANTS);
                SerializeEquipSlot(binWriter, EquipSlot.SHOES);
                SerializeEquipSlot(binWriter, EquipSlot.BELT);
                SerializeEquipSlot(binWriter, EquipSlot.BACK);
            }

            byte[] returnArray = memoryStream.ToArray();

            return returnArray;
        }

        private byte[] SerializeMEGGUMPByteArray()
        {
            // Same slot-id-plus-item layout for the seven MEG slots held by the HUD's MEG window.
            MemoryStream memoryStream = new MemoryStream();

            using (BinaryWriter binWriter = new BinaryWriter(memoryStream))
            {
                SerializeEquipSlot(binWriter, EquipSlot.MEG_GRAPPLE_GEM);
                SerializeEquipSlot(binWriter, EquipSlot.MEG_MANIPULATE_GEM);
                SerializeEquipSlot(binWriter, EquipSlot.MEG_EXTRACT_GEM);
                SerializeEquipSlot(binWriter, EquipSlot.MEG_ILLUMINATE_GEM);
                SerializeEquipSlot(binWriter, EquipSlot.MEG_LENS);
                SerializeEquipSlot(binWriter, EquipSlot.MEG_CORE);
                SerializeEquipSlot(binWriter, EquipSlot.MEG_MOUNT);
            }

            byte[] returnArray = memoryStream.ToArray();

            return returnArray;
        }

        private byte[] SerializeCraftingGUMPByteArray()
        {
            // Writes the crafting window's item count, then every item except the window's result
            // item and required tool.
            MemoryStream memoryStream = new MemoryStream();

            using (BinaryWriter binWriter = new BinaryWriter(memoryStream))
            {
                binWriter.Write(SpaceGame._hud._craftingWindow.Contents.Count);
                foreach (InventoryItem item in SpaceGame._hud._craftingWindow.Contents)
                {
                    if (SpaceGame._hud._craftingWindow._resultItem != item && SpaceGame._hud._craftingWindow._requiredTool != item)
                    {
                        item.SerializeBinWriter(binWriter);
                    }
                }
            }

            byte[] returnArray = memoryStream.ToArray();

            return returnArray;
        }

        private byte[] SerializeBuildGUMPByteArray()
        {
            // Writes the build window's item count, then every item in it.
            MemoryStream memoryStream = new MemoryStream();

            using (BinaryWriter binWriter = new BinaryWriter(memoryStream))
            {
                binWriter.Write(SpaceGame._hud._buildWindow.Contents.Count);
                foreach (InventoryItem item in SpaceGame._hud._buildWindow.Contents)
                {
                    item.SerializeBinWriter(binWriter);

                }
            }

            byte[] returnArray = memoryStream.ToArray();

            return returnArray;
        }

        /// <summary>
        /// Writes nothing for an empty slot, so a reader only sees the slots that were filled.
        /// </summary>
        private void SerializeEquipSlot(BinaryWriter binWriter, EquipSlot equipSlot)
        {
            InventoryItem itemEquippedInSlot = GetItemEquippedInSlot(equipSlot);
            if (itemEquippedInSlot != null)
            {
                binWriter.Write((int)equipSlot);
                itemEquippedInSlot.SerializeBinWriter(binWriter);
            }
        }

        /// <summary>
        /// Maps a slot to what is equipped there. Body slots come from this entity's fields and MEG
        /// slots from the HUD's MEG window; any other slot value gives null.
        /// </summary>
        private InventoryItem GetItemEquippedInSlot(EquipSlot equipSlot)
        {
            InventoryItem returnInv = null;

            switch (equipSlot)
            {
                case EquipSlot.HELMET:
                    return _equippedHelmet;
                case EquipSlot.TORSO:
                    return _equippedTorso;
                case EquipSlot.ARM:
                    return _equippedArms;
                case EquipSlot.LEG:
                    return _equippedLeg;
                case EquipSlot.GLOVE:
                    return _equippedGlove;
                case EquipSlot.BOOT:
                    return _equippedBoot;

                case EquipSlot.HAT:
                    return _equippedHat;
                case EquipSlot.SHIRT:
                    return _equippedShirt;
                case EquipSlot.PANTS:
                    return _equippedPants;
                case EquipSlot.SHOES:
                    return _equippedShoes;
                case EquipSlot.BELT:
                    return _equippedBelt;
                case EquipSlot.BACK:
                    return _equippedBack;

                case EquipSlot.MEG_GRAPPLE_GEM:
                    return SpaceGame._hud._gumpMEG.GrappleGem;
                case EquipSlot.MEG_EXTRACT_GEM:
                    return SpaceGame._hud._gumpMEG.ExtractGem;
                case EquipSlot.MEG_ILLUMINATE_GEM:
                    return SpaceGame._hud._gumpMEG.IlluminateGem;
                case EquipSlot.MEG_MANIPULATE_GEM:
                    return SpaceGame._hud._gumpMEG.ManipulateGem;
                case EquipSlot.MEG_LENS:
                    return SpaceGame._hud._gumpMEG.Lens;
                case EquipSlot.MEG_CORE:
                    return SpaceGame._hud._gumpMEG.Core;
                case EquipSlot.MEG_MOUNT:
                    return SpaceGame._hud._gumpMEG.Mount;
            }
            return returnInv;
        }

        /// <summary>
        /// Reads slot-id-plus-item pairs until PeekChar reports the end. The slot id is read but
        /// not used: each armor item is equipped through its own Use method, and non-armor items
        /// are read and dropped.
        /// </summary>
        private void DeSerializeEquipmentByteArray(byte[] byteArray)
        {
            using (MemoryStream memoryStream = new MemoryStream(byteArray))
            {
                using (BinaryReader binReader = new BinaryReader(memoryStream))
                {
                    while (binReader.PeekChar() != -1)
                    {
                        int equipSlotId = binReader.ReadInt32();
                        InventoryItem item = InventoryItem.DeSerializeBinReader(binReader);

                        if (item is ArmorItem)
                        {
                            ArmorItem armor = item as ArmorItem;
                            armor.Use(this, SpaceGame._hud, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads pairs until the end and stores each item in the matching MEG window slot. Unknown
        /// slot ids are read and ignored.
        /// </summary>
        private void DeSerializeMEGGUMPByteArray(byte[] byteArray)
        {
            using (MemoryStream memoryStream = new MemoryStream(byteArray))
            {
                using (BinaryReader binReader = new BinaryReader(memoryStream))
                {
                    while (binReader.PeekChar() != -1)
                    {
                        EquipSlot equipSlotId = (EquipSlot)binReader.ReadInt32();
                        InventoryItem item = InventoryItem.DeSerializeBinReader(binReader);

                        switch (equipSlotId)
                        {
                            case EquipSlot.MEG_EXTRACT_GEM:
                                SpaceGame._hud._gumpMEG.ExtractGem = item;
                                break;
                            case EquipSlot.MEG_GRAPPLE_GEM:
                                SpaceGame._hud._gumpMEG.GrappleGem = item;
                                break;
                            case EquipSlot.MEG_ILLUMINATE_GEM:
                                SpaceGame._hud._gumpMEG.IlluminateGem = item;
                                break;
                            case EquipSlot.MEG_MANIPULATE_GEM:
                                SpaceGame._hud._gumpMEG.ManipulateGem = item;
                                break;
                            case EquipSlot.MEG_LENS:
                                SpaceGame._hud._gumpMEG.Lens = item;
                                break;
                            case EquipSlot.MEG_CORE:
                                SpaceGame._hud._gumpMEG.Core = item;
                                break;
                            case EquipSlot.MEG_MOUNT:
                                SpaceGame._hud._gumpMEG.Mount = item;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a count and adds that many items to the crafting window. Any read failure is
        /// logged and stops loading, including the one from the empty array DeSerialize
        /// substitutes; items added before the failure stay.
        /// </summary>
        private void DeSerializeCraftingGUMPByteArray(byte[] byteArray)
        {
            using (MemoryStream memoryStream = new MemoryStream(byteArray))
            {
                using (BinaryReader binReader = new BinaryReader(memoryStream))
                {
                    try
                    {
                        int bufferSize = binReader.ReadInt32();

                        for (int i = 0; i < bufferSize; i++)
                        {
                            InventoryItem item = InventoryItem.DeSerializeBinReader(binReader);
                            SpaceGame._hud._craftingWindow.AddItem(item);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine("Error deserializing crafting gump");
                        Logger.WriteLine(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Same as the crafting reader, but fills the build window.
        /// </summary>
        private void DeSerializeBuildGUMPByteArray(byte[] byteArray)
        {
            using (MemoryStream memoryStream = new MemoryStream(byteArray))
            {
                using (BinaryReader binReader = new BinaryReader(memoryStream))
                {
                    try
                    {
                        int bufferSize = binReader.ReadInt32();

                        for (int i = 0; i < bufferSize; i++)
                        {
                            InventoryItem item = InventoryItem.DeSerializeBinReader(binReader);
                            SpaceGame._hud._buildWindow.AddItem(item);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine("Error deserializing crafting gump");
                        Logger.WriteLine(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Grades a landing when the bottom side touches after the player was airborne, using the
        /// velocity from before the physics step. Above 25 faceplants with 2 s of disruption, above
        /// 17 lands hard for 1 s, above 13 plays land for 0.8 s, anything lower only plays the
        /// footstep. Example: landing at 20 chooses landHard.
        /// </summary>
        public override void Collided(string sideName, Map map)
        {
            Vector2 center = new Vector2(this.X + (this.Width / 2f), this.Y + (this.Height / 2f));
            double row = Math.Floor(center.X / Map.TILE_WIDTH);
            double col = Math.Floor(center.Y / Map.TILE_HEIGHT);

            //If we werent on the ground but are now
            if (_wasInAir && sideName == "bottom")
            {
                if (_lastVelocity.Y > _veryHeavyFallVelocityCutoff)
                {
                    Tile tileStandingOn = this.GetTileStandingOn();
                    AudioHandler.PlayStep(this, tileStandingOn);
                    _animationPlayer.TransitionToAnimation("faceplant", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                    // While DisruptTime is positive, HandleRealPlayer skips turning, HandleState
                    // skips jumping, and Update skips the walk and run animations.
                    this.DisruptTime = 2000;
                }
                else if (_lastVelocity.Y > _heavyFallVelocityCutoff)
                {
                    Tile tileStandingOn = this.GetTileStandingOn();
                    AudioHandler.PlayStep(this, tileStandingOn);
                    _animationPlayer.TransitionToAnimation("landHard", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                    this.DisruptTime = 1000;
                }
                else if (_lastVelocity.Y > _mediumFallVelocityCutoff)
                {
                    Tile tileStandingOn = this.GetTileStandingOn();
                    AudioHandler.PlayStep(this, tileStandingOn);
                    _animationPlayer.TransitionToAnimation("land", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                    this.DisruptTime = 800;
                }
                else
                {
                    Tile tileStandingOn = this.GetTileStandingOn();
                    AudioHandler.PlayStep(this, tileStandingOn);
                }

                // Grass landing puff directly below the center, sampled the same way as
                // GetTileStandingOn.
                Vector2 bottomOfMe = new Vector2(this.X + this.Width / 2, this.Y + this.Height + 5);
                IntPoint tileLocAtPoint = this._map.GetTileLocAtPoint(bottomOfMe.X, bottomOfMe.Y);
                Tile tile = this._map.GetTileUnsafe(tileLocAtPoint.X, tileLocAtPoint.Y);
                if (tile != null)
                {
                    if (tile.CoveringType == CoveringType.GRASS)
                    {
                        ParticleHandler.GetNextCachedParticleEffectInstance("ParticleEffects/grass_kickup").Trigger(new Vector2(bottomOfMe.X, bottomOfMe.Y - 5f));
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame order: read input (local mouse or networked state), derive movement flags,
        /// ease rotations, commit queued item swaps, run base physics, then choose animations,
        /// update items, equipment and mob contact, smooth the drawn position and regenerate
        /// energy. Later steps read flags set earlier in the same call, so reordering them changes
        /// behaviour.
        /// </summary>
        public override void Update(GameTime gameTime, Map map)
        {
            // Position before physics; HandleBottomOnlyCollisions steps down from here to catch
            // one-way platforms crossed during this frame.
            Vector2 startPosition = new Vector2(X, Y);
            _justFlipped = false;

            // Only the instance stored as SpaceGame._playerEntity reads the local mouse; every
            // other instance is driven by networked flags.
            if (this == SpaceGame._playerEntity)
            {
                HandleRealPlayer();
            }
            else
            {
                HandleRemotePlayer();
            }

            _isDisplayingAIThisFrame = false;
            HandleState();
            HandleRotation(gameTime);

            // The default arm angle is ±70 degrees, the same size as SWITCH_HELD_ITEM_DESTINATION,
            // with the sign following the facing.
            double defaultHRad;

            if (isFlipped)
            {
                defaultHRad = GeomUtils.DegreeToRadian(-70);
            }
            else
            {
                defaultHRad = GeomUtils.DegreeToRadian(70);
            }

            // With nothing held in either slot, the arm is pinned at the default angle.
            if (_heldItem == null && _quickSlotHeldItem == null)
            {
                _holdRotation = (float)defaultHRad;
            }

            // A queued held item is committed only when nothing is held, or once the arm has eased
            // to within 0.1 degrees of the default angle. While the swap is queued, HandleRotation
            // drives the arm toward that angle.
            if (_heldItem != _nextHeldItem)
            {
                if (_heldItem == null || Math.Abs(GeomUtils.diffAngleDeg((float)_holdRotation, (float)defaultHRad)) < 0.1)
                {
                    ActuallyEquipNextHeldItem();
                }

            }

            // Quick-slot swaps follow the same rule, and are also allowed at once when both slots
            // are empty.
            if (_quickSlotHeldItem != _nextQuickSlotHeldItem)
            {
                if (_heldItem == null && _quickSlotHeldItem == null ||
                    Math.Abs(GeomUtils.diffAngleDeg((float)_holdRotation, (float)defaultHRad)) < 0.1)
                {
                    ActuallyEquipNextQuickSlotHeldItem();
                }
            }

            // Notifies the quick-slot item once the arm is within 0.2 degrees of the aim.
            if (_quickSlotHeldItem != null)
            {
                if (Math.Abs(GeomUtils.diffAngleDeg((float)_holdRotation, this._pointRotation)) < 0.2)
                {
                    _quickSlotHeldItem.QuickReachedCorrectHoldRotation();
                }
            }

            base.Update(gameTime, map);

            // Captured after the physics step and read later, when deciding between the turn,
            // crouch and idle animations.
            Boolean wasIgnoringCollisions = _ignoringCollisions;
            // Both values describe the state right after physics and are read by Collided on a
            // later call to recognise and grade a landing.
            _wasInAir = (isOnGround() == false);
            _lastVelocity = new Vector2(this.Velocity.X, this.Velocity.Y);

            HandleSuckingItems();

            // Only the local player has a camera and a real mouse. Its world mouse position is the
            // screen field position plus the screen mouse position.
            if (this == SpaceGame._playerEntity)
            {
                map.CalculateScreenGameFieldPosition(this, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
                this.GlobalMouseX = (int)(_map._screenGameFieldPosition.X + GameInput._currentMouseState.X);
                this.GlobalMouseY = (int)(_map._screenGameFieldPosition.Y + GameInput._currentMouseState.Y);
            }

            // Drops the held item once it has left the inventory and is not a derived item. This
            // only happens for players without PooBrain set, which excludes network-built copies;
            // EquipHeldItem(null, true) also informs the server.
            if (_heldItem != null)
            {
                if (PooBrain == false)
                {
                    if (GetInventory().FindMatchingItem(_heldItem) == null && !_derivedWeapons.Contains(_heldItem))
                    {
                        EquipHeldItem(null, true);
                    }
                }
            }

            // One-way platform check, only while airborne and moving downward.
            if (!_isOnGround && _vel.Y > 0f)
            {
                HandleBottomOnlyCollisions(startPosition);
            }

            // The whole animation choice below is skipped while an override animation plays, and
            // the air part also while seated.
            if (!_playingOverrideAnimation)
            {
                if (!IsSitting)
                {
                    // Falling faster than 6 with no blend in progress.
                    if (!_isOnGround && _vel.Y > 6.0f)
                    {
                        if (_animationPlayer.Transitioning == false)
                        {
                            Vector2 center = GetGlobalCenter();
                            Vector2 bottomCenter = new Vector2(center.X, center.Y + (Height / 2));
                            // Tile under the bottom center. freeFall stays true only if that tile
                            // and the one below it are both walkable.
                            IntPoint t = new IntPoint((int)Math.Floor((bottomCenter.X / Map.TILE_WIDTH)), (int)Math.Floor((bottomCenter.Y / Map.TILE_HEIGHT)));
                            Boolean freeFall = true;

                            for (int i = 0; i < 2; i++)
                            {
                                if (!map.IsTileWalkable(t.X, t.Y + i))
                                {
                                    freeFall = false;
                                    break;
                                }
                            }

                            // The fall pose starts only when not already jumping or falling;
                            // freefall replaces it once speed exceeds 25 with open space below.
                            if (_animationPlayer.CurrentAnimation != "jump" && _animationPlayer.CurrentAnimation != "fall" && _animationPlayer.CurrentAnimation != "freefall")
                            {
                                if (freeFall)
                                {
                                    _animationPlayer.TransitionToAnimation("fall", 0.2f);
                                }

                            }

                            if (freeFall && _lastVelocity.Y > _freefallVelocityCutoff && !_animationPlayer.Transitioning && _animationPlayer.CurrentAnimation != "freefall")
                            {
                                _animationPlayer.TransitionToAnimation("freefall", 0.2f);
                            }

                            // Standing height is 112 and crouched height is 91. Moving Y by the
                            // 21-pixel difference keeps the feet where they were, and findCorners
                            // rebuilds the collision points for the new height. The same pattern
                            // repeats below.
                            if (!isCrouched && _height == 91)
                            {
                                _height = 112;
                                Y = (float)(Y - 21);
                                findCorners();
                            }
                        }
                    }
                    else if (_vel.Y < 0f && _landed)
                    {
                        // Rising after having landed: either the takeoff timer is already running,
                        // or this is the first rising frame and a takeoff animation starts.
                        if (_doJumpTimer)
                        {
                            _jumpTimer += gameTime.ElapsedGameTime.Milliseconds;
                            // Example: with 16 ms frames the timer passes 150 ms on the tenth
                            // following frame. The pose then switches to the airborne jump, and
                            // clearing _landed stops this block until the next landing.
                            if (_jumpTimer >= _jumpTimeout)
                            {
                                Logger.WriteLine("Jump");
                                _jumpTimer = 0;

                                if (_animationPlayer.CurrentAnimation != "jump" && _animationPlayer.CurrentAnimation != "fall" && _animationPlayer.CurrentAnimation != "freefall")
                                {
                                    _animationPlayer.TransitionToAnimation("jump", 0.4f);
                                }

                                _landed = false;
                                _doJumpTimer = false;
                            }
                        }
                        else
                        {
                            // Moving forward means moving the way the rig faces: unflipped with
                            // positive VelX, or flipped with negative VelX. Running forward takes
                            // off with leap; anything else uses jumpBegin.
                            Boolean isMovingForward = false;
                            if (this.isFlipped == false && VelX > 0)
                            {
                                isMovingForward = true;
                            }
                            else if (this.isFlipped == true && VelX < 0)
                            {
                                isMovingForward = true;
                            }

                            if (isRunning == true && isMovingForward == true)
                            {
                                if (_animationPlayer.CurrentAnimation != "leap")
                                {
                                    _animationPlayer.TransitionToAnimation("leap", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                    //Reset timer
                                    _jumpTimer = 0;
                                    _doJumpTimer = true;
                                }
                            }
                            else
                            {
                                if (_animationPlayer.CurrentAnimation != "jumpBegin")
                                {
                                    _animationPlayer.TransitionToAnimation("jumpBegin", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                    //Reset timer
                                    _jumpTimer = 0;
                                    _doJumpTimer = true;
                                }
                            }
                        }

                        if (!isCrouched && _height == 91)
                        {
                            _height = 112;
                            Y = (float)(Y - 21);
                            findCorners();
                        }
                    }
                }


                // On the ground, outside vehicles and not seated; setting _landed re-arms the jump
                // takeoff.
                if (_isOnGround && CurVehicle == null && this._isSitting == false)
                {
                    _landed = true;

                    if (this.Dying == false)
                    {
                        // Walking needs a horizontal speed above 0.5 and no disruption; otherwise
                        // the standing branch below runs.
                        if ((Math.Abs(_vel.X) > (0.5)) && this.DisruptTime <= 0)
                        {
                            if (isCrouched == true)
                            {
                                if (_animationPlayer.Transitioning == false)
                                {
                                    // _turned picks the backward variants here and in the run and
                                    // walk branches.
                                    if (_turned != true)
                                    {
                                        if (_animationPlayer.CurrentAnimation != "crouchWalk")
                                        {
                                            // From idle or upright walking the blend uses 0.1;
                                            // from any other animation it takes the slower 0.25.
                                            if (_animationPlayer.CurrentAnimation == "idle" || _animationPlayer.CurrentAnimation == "walk" || _animationPlayer.CurrentAnimation == "walkBack")
                                            {
                                                _animationPlayer.TransitionToAnimation("crouchWalk", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                            }
                                            else
                                            {
                                                _animationPlayer.TransitionToAnimation("crouchWalk", 0.25f);
                                            }
                                            _animationPlayer.PlaySpeedMultiplier = 1.0f;
                                        }
                                    }
                                    else
                                    {
                                        if (_animationPlayer.CurrentAnimation != "crouchWalkBack")
                                        {
                                            if (_animationPlayer.CurrentAnimation == "idle" || _animationPlayer.CurrentAnimation == "walk" || _animationPlayer.CurrentAnimation == "walkBack")
                                            {
                                                _animationPlayer.TransitionToAnimation("crouchWalkBack", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                            }
                                            else
                                            {
                                                _animationPlayer.TransitionToAnimation("crouchWalkBack", 0.25f);
                                            }

                                            _animationPlayer.PlaySpeedMultiplier = 1.0f;
                                        }
                                    }

                                    // Crouching shrinks the box to 91 and moves Y down by 21 so
                                    // the feet stay on the ground.
                                    if (_height == 112)
                                    {
                                        _height = 91;
                                        Y = (float)(Y + 21);
                                        findCorners();
                                    }
                                }
                            }
                            else if (isRunning == true)
                            {
                                if (_turned != true)
                                {
                                    if (_animationPlayer.CurrentAnimation != "run")
                                    {
                                        // Also checks the blend target, so a run blend already
                                        // under way is not restarted every frame.
                                        if (_animationPlayer.CurrentAnimation != "run" && _animationPlayer.transitionAnimation != "run")
                                        {

                                            _animationPlayer.TransitionToAnimation("run", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                            _animationPlayer.PlaySpeedMultiplier = 1.0f;
                                        }
                                    }
                                }
                                else
                                {
                                    if (_animationPlayer.CurrentAnimation != "runBack")
                                    {
                                        if (_animationPlayer.CurrentAnimation != "runBack" && _animationPlayer.transitionAnimation != "runBack")
                                        {

                                            _animationPlayer.TransitionToAnimation("runBack", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                            _animationPlayer.PlaySpeedMultiplier = 1.0f;
                                        }
                                    }
                                }

                                if (_height == 91)
                                {
                                    _height = 112;
                                    Y = (float)(Y - 21);
                                    findCorners();
                                }
                            }
                            else
                            {
                                if (_turned != true)
                                {
                                    if (_animationPlayer.CurrentAnimation != "walk" && _animationPlayer.transitionAnimation != "walk")
                                    {
                                        _animationPlayer.TransitionToAnimation("walk", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                        _animationPlayer.PlaySpeedMultiplier = 1.0f;
                                    }
                                }
                                else
                                {
                                    if (_animationPlayer.CurrentAnimation != "walkBack" && _animationPlayer.transitionAnimation != "walkBack")
                                    {
                                        _animationPlayer.TransitionToAnimation("walkBack", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                        _animationPlayer.PlaySpeedMultiplier = 1.0f;
                                    }
                                }

                                if (_height == 91)
                                {
                                    _height = 112;
                                    Y = (float)(Y - 21);
                                    findCorners();
                                }
                            }
                        }
                        else
                        {
                            // Standing still. Skipped on frames where collisions were being
                            // ignored.
                            if (wasIgnoringCollisions == false)
                            {
                                // The mouse crossed the screen center this frame, so the turn
                                // animation plays unless crouched.
                                if (_switchedSides && isCrouched == false)
                                {
                                    _animationPlayer.TransitionToAnimation("turn", 0.08f);
                                }
                                if (isCrouched == true)
                                {
                                    // Crouch blends in at 0.25 from an attack or a crouch walk,
                                    // and at 0.1 from anything else.
                                    if (_animationPlayer.transitionAnimation != "crouch")
                                    {
                                        if (_animationPlayer.CurrentAnimation == "manCrouchAttack")
                                        {
                                            _animationPlayer.TransitionToAnimation("crouch", 0.25f);
                                        }
                                        else if (_animationPlayer.CurrentAnimation == "crouchWalk" || _animationPlayer.CurrentAnimation == "crouchWalkBack")
                                        {
                                            _animationPlayer.TransitionToAnimation("crouch", 0.25f);
                                        }
                                        else
                                        {
                                            _animationPlayer.TransitionToAnimation("crouch", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                        }
                                    }

                                    if (_height == 112)
                                    {
                                        _height = 91;
                                        Y = (float)(Y + 21);
                                        findCorners();
                                    }
                                }
                                else
                                {
                                    // Returns to idle only after any blend has finished, and never
                                    // interrupts respawner steps, look poses, emotes or the
                                    // stand-up. Each source animation below gets its own blend
                                    // time, and faceplant goes through standUp first.
                                    if (_animationPlayer.CurrentAnimation != "idle")
                                    {
                                        if (_animationPlayer.Transitioning == false)
                                        {
                                            if (_animationPlayer.CurrentAnimation != "respawnerStepUp")
                                            {
                                                if (_animationPlayer.CurrentAnimation != "respawnerStepDown")
                                                {
                                                    if (_animationPlayer.CurrentAnimation != "lookUp")
                                                    {
                                                        if (_animationPlayer.CurrentAnimation != "lookDown")
                                                        {
                                                            if (_animationPlayer.CurrentAnimation != "dance")
                                                            {
                                                                if (_animationPlayer.CurrentAnimation != "rockOut")
                                                                {
                                                                    if (_animationPlayer.CurrentAnimation != "bow")
                                                                    {
                                                                        if (_animationPlayer.CurrentAnimation != "salute")
                                                                        {
                                                                            if (_animationPlayer.CurrentAnimation != "standUp")
                                                                            {
                                                                                if (_animationPlayer.CurrentAnimation == "sit")
                                                                                {
                                                                                    _animationPlayer.TransitionToAnimation("idle", 0.25f);
                                                                                }
                                                                                else if (_animationPlayer.CurrentAnimation == "faceplant")
                                                                                {
                                                                                    _animationPlayer.TransitionToAnimation("standUp", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                                                                }
                                                                                else if (_animationPlayer.CurrentAnimation == "standUp")
                                                                                {
                                                                                    _animationPlayer.TransitionToAnimation("idle", 0.25f);
                                                                                }
                                                                                else if (_animationPlayer.CurrentAnimation == "landHard")
                                                                                {
                                                                                    _animationPlayer.TransitionToAnimation("idle", 0.50f);
                                                                                }
                                                                                else if (_animationPlayer.CurrentAnimation == "land")
                                                                                {
                                                                                    _animationPlayer.TransitionToAnimation("idle", 0.3f);
                                                                                }
                                                                                else if (_animationPlayer.CurrentAnimation == "manAttack" ||
                                                                                    _animationPlayer.CurrentAnimation == "manAttackUp" ||
                                                                                    _animationPlayer.CurrentAnimation == "manAttackFwd" ||
                                                                                    _animationPlayer.CurrentAnimation == "manAttackDown" ||
                                                                                    _animationPlayer.CurrentAnimation == "manCrouchAttack")
                                                                                {
                                                                                    _animationPlayer.TransitionToAnimation("idle", 0.3f);
                                                                                }
                                                                                else
                                                                                {
                                                                                    _animationPlayer.TransitionToAnimation("idle", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        if (_height == 91)
                                        {
                                            _height = 112;
                                            Y = (float)(Y - 21);
                                            findCorners();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            HandleHeldItem(gameTime);
            HandleQuickSlots(gameTime);

            // Holding space with a jetpack equipped fires the jetpack every frame; HandleState
            // skips Jump in that case.
            if (this.HoldingSpace && _equippedBack != null && _equippedBack is Jetpack)
            {
                Jetpack jetpack = _equippedBack as Jetpack;
                jetpack.Using(gameTime, this);
            }

            #region Equipment
            // Per-frame updates for the helmet, torso, leg, boot, arm and back slots; gloves and
            // clothing are not updated here.
            if (_equippedHelmet != null)
            {
                _equippedHelmet.UpdateEquipped(gameTime, this);
            }

            if (_equippedTorso != null)
            {
                _equippedTorso.UpdateEquipped(gameTime, this);
            }

            if (_equippedLeg != null)
            {
                _equippedLeg.UpdateEquipped(gameTime, this);
            }

            if (_equippedBoot != null)
            {
                _equippedBoot.UpdateEquipped(gameTime, this);
            }

            if (_equippedArms != null)
            {
                _equippedArms.UpdateEquipped(gameTime, this);
            }

            if (_equippedBack != null)
            {
                _equippedBack.UpdateEquipped(gameTime, this);
            }
            #endregion

            // Runs after movement, so stomps and contact damage use this frame's position.
            HandleEntityCollisions();

            if (_onADime)
            {
                this.VelX = 0;
            }

            // Players with PooBrain set are drawn at DisplayPos, which chases Pos. The factor
            // grows by elapsed ms / 100, so with 16 ms frames it is 0.16, 0.32, … After about
            // seven frames it reaches 1, or the gap drops to 4 pixels, and the display snaps to
            // Pos and the factor resets. Other players are drawn exactly at Pos.
            if (this.PooBrain == true)
            {
                float dist = Vector2.Distance(this.Pos, this.DisplayPos);
                if (dist > 4 && amount < 1f)
                {

                    amount += gameTime.ElapsedGameTime.TotalMilliseconds / 100f;
                    this.DisplayPos = Vector2.Lerp(this.DisplayPos, this.Pos, (float)amount);
                }
                else
                {
                    amount = 0f;
                    this.DisplayPos = this.Pos;
                }
            }
            else
            {
                this.DisplayPos = this.Pos;
            }

            // Also removes items that report themselves dead.
            UpdateInventoryItems(gameTime);

            _lastPosition.X = Pos.X;
            _lastPosition.Y = Pos.Y;

            // The AI updates after the player's position is settled for this frame.
            _aiEntity.Update(gameTime);

            #region Holding frowny face / pondering animation

            // Standing still with an item and no blend running, the look pose follows the aim.
            if (this._heldItem != null && this.isOnGround() == true && Math.Abs(this.VelX) == 0f && _animationPlayer.Transitioning == false)
            {
                if (_animationPlayer.CurrentAnimation == "idle" || _animationPlayer.CurrentAnimation == "lookUp" || _animationPlayer.CurrentAnimation == "lookDown")
                {
                    //change the head position to match the gun
                    float holdRot = this.PointRotation;
                    // Converts the aim to degrees where 90 is straight ahead for either facing:
                    // unflipped adds 90, flipped uses 360 − (d + 270). Example: unflipped
                    // PointRotation 0 gives 90, so idle; −1 rad is about −57.3 degrees, which
                    // gives 32.7, below 55, so lookUp.
                    double holdRotDeg = GeomUtils.RadianToDegree(holdRot);
                    if (isFlipped == true)
                    {
                        holdRotDeg += 270;
                        holdRotDeg = 360 - holdRotDeg;
                    }
                    else
                    {
                        holdRotDeg += 90;
                    }

                    if (holdRotDeg < 55)
                    {
                        //up looking
                        if (_animationPlayer.CurrentAnimation != "lookUp")
                        {
                            _animationPlayer.TransitionToAnimation("lookUp", 0.3f);
                        }
                    }
                    else if (holdRotDeg > 125)
                    {
                        //down looking
                        if (_animationPlayer.CurrentAnimation != "lookDown")
                        {
                            _animationPlayer.TransitionToAnimation("lookDown", 0.3f);
                        }
                    }
                    else
                    {
                        //straight forward
                        if (_animationPlayer.CurrentAnimation != "idle")
                        {
                            _animationPlayer.TransitionToAnimation("idle", 0.3f);
                        }
                    }
                }
            }
            #endregion

            #region Calculate Energy
            // Regenerates 2 energy per second, so a 16 ms frame adds 0.032, capped at MaxEnergy.
            this.Energy += (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f * 2f;

            if (this.Energy > this.MaxEnergy)
            {
                this.Energy = this.MaxEnergy;
            }
            #endregion
        }

        /// <summary>
        /// Walks the inventory backwards so removing a dead item does not shift the items still to
        /// be visited.
        /// </summary>
        private void UpdateInventoryItems(GameTime gameTime)
        {
            int c = _inventory.Contents.Count;
            for (int i = c - 1; i >= 0; i--)
            {
                InventoryItem item = _inventory.Contents[i];
                item.UpdateInInventory(gameTime);

                if (item.IsDead == true)
                {
                    _inventory.Contents.Remove(item);
                }
            }
        }

        /// <summary>
        /// Server-side pickup. While SuckingUpItems is on, every item in the current chunk's nearby
        /// list within GrabRange of the player's center is removed from the world and announced as
        /// picked up. An open container's window is closed first.
        /// </summary>
        protected void HandleSuckingItems()
        {
            if (SpaceGame._server._serverRunning == true && this.SuckingUpItems == true)
            {
                List<InventoryItem> nearbyItems = this._curChunk.NearbyItems;
                foreach (InventoryItem item in nearbyItems)
                {
                    if (GeomUtils.isWithin(item.CurGlobalCenter.X, item.CurGlobalCenter.Y, this.CurGlobalCenter.X, this.CurGlobalCenter.Y, this.GrabRange))
                    {
                        if (item is ContainerItem)
                        {
                            ContainerItem container = (ContainerItem)item;
                            container.GetContainerUI().Close(SpaceGame._hud);
                        }
                        item.CurChunk.RemoveItemFromWorld(item);
                        SpaceGame._server.SendPlayerPickUpItemRemote(this, item.ItemID);
                    }
                }
            }
        }

        /// <summary>
        /// Counts WarTime and ComboFailureTime down by elapsed milliseconds, stopping at zero.
        /// </summary>
        protected override void HandleTimers(GameTime gameTime)
        {
            base.HandleTimers(gameTime);

            if (WarTime > 0)
            {
                WarTime -= gameTime.ElapsedGameTime.Milliseconds;
                if (WarTime < 0)
                {
                    WarTime = 0;
                }
            }

            if (ComboFailureTime > 0)
            {
                ComboFailureTime -= gameTime.ElapsedGameTime.Milliseconds;
                if (ComboFailureTime < 0)
                {
                    ComboFailureTime = 0;
                }
            }
        }

        private void HandleAnimations(GameTime gameTime)
        {
        }

        //Called first in the player update loop to pull information from the keyboard/mouse to put it into the player state
        private void HandleRealPlayer()
        {
            // Local input step, run first in Update. Facing comes from the half of the screen the
            // mouse is on, or from velocity while moving toward an entity. Nothing changes while
            // dying, seated, in an override animation, in a vehicle or disrupted.
            _switchedSides = false;
            _turned = false;

            Vector2 mouseGlobal = new Vector2((float)GameInput._currentMouseState.X, (float)GameInput._currentMouseState.Y);

            if (Dying == false && IsSitting == false && _playingOverrideAnimation == false && CurVehicle == null && DisruptTime <= 0)
            {
                //handle turning around
                if (this.MovementState == DynamicEntity.MOVEMENT_STATE_MOVE_TO_ENTITY_DYNAMIC)
                {
                    if (this.VelX < 0)
                    {
                        this.FacingLeft = true;
                        _turned = true;

                        // _turned survives only while Direction is 1: facing left while moving
                        // right.
                        if (this._direction != 1)
                        {
                            _turned = false;
                        }
                    }
                    else if (this.VelX > 0)
                    {
                        this.FacingLeft = false;
                        if (this._direction == -1)
                        {
                            _turned = true;
                        }
                    }
                }
                else
                {
                    // Example: moving right (Direction 1) with the mouse on the left half sets
                    // FacingLeft and keeps _turned, so isFlipped becomes !false = true and the
                    // backward animations play. Moving left (Direction −1) with the same mouse
                    // clears _turned, and isFlipped is true directly.
                    if (mouseGlobal.X < SpaceGame.SCREEN_WIDTH / 2)
                    {
                        if (_facingLeft == false)
                        {
                            _switchedSides = true;
                        }

                        this.FacingLeft = true;
                        _turned = true;

                        if (this._direction != 1)
                        {
                            _turned = false;
                        }
                    }
                    else
                    {
                        if (_facingLeft == true)
                        {
                            _switchedSides = true;
                        }

                        this.FacingLeft = false;

                        if (this._direction == -1)
                        {
                            _turned = true;
                        }
                    }
                }

                // The flip is Direction == −1, inverted when turned. A change from the previous
                // value sets _justFlipped, which CalculateLaserGlobalRot checks.
                _justFlipped = false;
                bool initialFlipped = isFlipped;
                isFlipped = (Direction == -1);
                if (_turned == true)
                {
                    isFlipped = !isFlipped;
                }

                if (initialFlipped != isFlipped)
                {
                    _justFlipped = true;
                }
            }
        }

        //Called first in the player update loop to query information from the network to put into the player state
        private void HandleRemotePlayer()
        {
            // Remote input step. Facing comes from the networked FacingLeft flag, and the flip is
            // derived the same way as for the local player, except that a dying player keeps the
            // previous flip.
            bool wasTurned = _turned;
            _turned = false;

            Vector2 mouseGlobal = new Vector2((float)GlobalMouseX, (float)GlobalMouseY);

            if (Dying == false)
            {
                //handle turning around
                if (FacingLeft == true)
                {
                    _turned = true;
                    if (this._direction != 1)
                    {
                        _turned = false;
                    }
                }
                else
                {
                    if (this._direction == -1)
                    {
                        _turned = true;
                    }
                }

                isFlipped = (Direction == -1);
                if (_turned == true)
                {
                    isFlipped = !isFlipped;
                }
            }

            // When the turned state changes, the arm and head jump straight to their destinations
            // instead of easing across.
            if (_turned != wasTurned)
            {
                HoldRotation = DestHoldRotation;
                HeadRotation = DestHeadRotation;
            }
        }

        public override void Jump()
        {
            base.Jump();
        }

        //Called in update loop, could probably have it only be done when a change happens or a timer hits or something
        public void HandleState()
        {
            // Turns the input flags into movement state: direction, run or walk speed, crouch with
            // a headroom check on release, jumping and attack flags. Moving while seated stands
            // the player up instead of moving.
            isMoving = false;
            isRunning = false;

            if (this.MovingLeft == true || this.MovingRight == true)
            {
                if (this.IsSitting == true)
                {
                    this.Stand();
                }
                else
                {
                    if (this.MovingLeft == true)
                    {
                        this.Direction = -1;
                        isMoving = true;
                    }
                    // If both directions are held, right wins because it is applied last.
                    if (this.MovingRight == true)
                    {
                        this.Direction = 1;
                        isMoving = true;
                    }
                }
            }
            else
            {
                isMoving = false;
            }

            if (this.IsSitting == false && this._playingOverrideAnimation == false)
            {
                // Space only jumps when no jetpack is equipped. SendStateUpdate makes
                // HandleNetwork send spatial state on its next call instead of waiting out the
                // 1000 ms interval.
                if (this.HoldingSpace == true)
                {
                    if (_equippedBack == null || !(_equippedBack is Jetpack))
                    {
                        // A jump needs ground contact and no disruption.
                        if (isOnGround() && this.DisruptTime <= 0)
                        {
                            Jump();
                            this.SendStateUpdate = true;
                        }
                    }
                }
                if (this.HoldingRun == true)
                {
                    isRunning = true;
                    this.Speed = RUN_SPEED;
                }
                else
                {
                    isRunning = false;
                    this.Speed = WALK_SPEED;
                }

                if (this.HoldingCrouch == true)
                {
                    isCrouched = true;
                    this.Speed = CROUCH_WALK_SPEED;
                }
                else
                {
                    // Releasing crouch stands the player up only if the tiles 21 pixels above the
                    // top-left and top-right corners do not block (IsTileBlockingGrab). Otherwise
                    // isCrouched stays true and crouch speed is forced below. 21 is the height
                    // regained when standing, from 91 to 112.
                    Vector2 bottomLeft = new Vector2(this.X, this.Y - 21);
                    Vector2 bottomRight = new Vector2(this.X + this.Width, this.Y - 21);
                    IntPoint leftHeadLoc = GetMap().GetTileLocAtPoint(bottomLeft.X, bottomLeft.Y);
                    IntPoint rightHeadLoc = GetMap().GetTileLocAtPoint(bottomRight.X, bottomRight.Y);
                    if (GetMap().IsTileBlockingGrab(leftHeadLoc.X, leftHeadLoc.Y) == false && GetMap().IsTileBlockingGrab(rightHeadLoc.X, rightHeadLoc.Y) == false)
                    {
                        isCrouched = false;
                        if (isRunning == true)
                        {
                            this.Speed = RUN_SPEED;
                        }
                        else
                        {
                            this.Speed = WALK_SPEED;
                        }
                    }
                }

                if (isCrouched == true)
                {
                    this.Speed = CROUCH_WALK_SPEED;
                }
            }

            // Attack flags are raised only while an item is held, but always cleared when the
            // button is released.
            if (this.LeftMouseDown == true)
            {
                if (_heldItem != null)
                {
                    _attacking = true;
                }
            }
            else
            {
                _attacking = false;
            }

            if (this.RightMouseDown == true)
            {
                if (_heldItem != null)
                {
                    _attackingAlternate = true;
                }
            }
            else
            {
                _attackingAlternate = false;
            }
        }

        //Called after the input handler so it has secured the state of the keyboard/mouse
        public void HandleRotation(GameTime gameTime)
        {
            // Eases the aim, arm and head angles each frame. While a held or quick-slot swap is
            // queued, the arm targets ±70 degrees at the faster switch speed; otherwise it follows
            // the point rotation. Both branches do the same work, because the destination methods
            // do their own local or remote branching.
            if (this == SpaceGame._playerEntity)
            {
                // The point rotation always tracks the aim, even during a swap, so the arm can
                // return straight to it afterwards.
                _destPointRotation = CalculateDestHoldRotation();
                _pointRotation = CalculateHoldRotationEasing(_pointRotation, _destPointRotation);

                if (_nextHeldItem != _heldItem || _quickSlotHeldItem != _nextQuickSlotHeldItem)
                {
                    if (isFlipped == true)
                    {
                        _destHoldRotation = (float)GeomUtils.DegreeToRadian(-SWITCH_HELD_ITEM_DESTINATION);
                    }
                    else
                    {
                        _destHoldRotation = (float)GeomUtils.DegreeToRadian(SWITCH_HELD_ITEM_DESTINATION);
                    }
                    _holdRotationSpeedDeg = HOLD_ROTATION_SPEED_SWITCH;
                }
                else
                {
                    _destHoldRotation = _destPointRotation;
                }
                _holdRotation = CalculateHoldRotationEasing(_holdRotation, _destHoldRotation);
                _destHeadRotation = CalculateDestHeadRotation();
                _headRotation = CalculateHeadRotationEasing(_headRotation, _destHeadRotation);
            }
            else
            {
                _destPointRotation = CalculateDestHoldRotation();
                _pointRotation = CalculateHoldRotationEasing(_pointRotation, _destPointRotation);

                if (_nextHeldItem != _heldItem || _quickSlotHeldItem != _nextQuickSlotHeldItem)
                {
                    if (isFlipped == true)
                    {
                        _destHoldRotation = (float)GeomUtils.DegreeToRadian(-SWITCH_HELD_ITEM_DESTINATION);
                    }
                    else
                    {
                        _destHoldRotation = (float)GeomUtils.DegreeToRadian(SWITCH_HELD_ITEM_DESTINATION);
                    }
                    _holdRotationSpeedDeg = HOLD_ROTATION_SPEED_SWITCH;
                }
                else
                {
                    _destHoldRotation = _destPointRotation;
                }
                _holdRotation = CalculateHoldRotationEasing(_holdRotation, _destHoldRotation);
                _destHeadRotation = CalculateDestHeadRotation();
                _headRotation = CalculateHeadRotationEasing(_headRotation, _destHeadRotation);
            }
        }

        /// <summary>
        /// Target arm angle. Disrupted players keep their previous destination. Remote players keep
        /// whatever destination was last assigned to them. The local player aims from the front
        /// upper arm bone's screen position toward the mouse, minus 90 degrees. The last two paths
        /// also set the easing speed to the pointing value.
        /// </summary>
        public float CalculateDestHoldRotation()
        {
            if (DisruptTime > 0)
            {
                return _destHoldRotation;
            }
            else if (this != SpaceGame._playerEntity)
            {
                _holdRotationSpeedDeg = HOLD_ROTATION_SPEED_POINT;
                return _destHoldRotation;
            }
            else
            {
                _holdRotationSpeedDeg = HOLD_ROTATION_SPEED_POINT; //actually points the gun into whatever direction its pointing
                float returnValueRad;
                // Screen position of the rig origin. Bone positions are added to it, with bone X
                // added when flipped and subtracted when not, matching the mirrored draw.
                Vector2 cameraGlobalPos = new Vector2(this.X - _map._screenGameFieldPosition.X + this._animationOffsetX, this.Y - _map._screenGameFieldPosition.Y + this._animationOffsetY);
                TextureBounds upperarmTextureBounds = _playerTextureDictionary.TextureCollection[_upperarmTextureName];

                int boneTransformIndex = _animationPlayer.GetBoneTransformIndex("frontUpperarm");

                BoneTransformation gunArmBoneTransformation = _animationPlayer.BoneTransformations[boneTransformIndex];
                Vector2 gunArmBonePos = gunArmBoneTransformation.Position;

                //this block doesnt take into account the head rotating.
                Vector2 mouseGlobal = new Vector2((float)GameInput._currentMouseState.X, (float)GameInput._currentMouseState.Y);

                Vector2 headDistantGlobalPoint;

                // The two points passed to getAimAngleRad are given in opposite order for the two
                // facings.
                if (isFlipped == true)
                {
                    headDistantGlobalPoint = new Vector2(cameraGlobalPos.X + gunArmBonePos.X, cameraGlobalPos.Y + gunArmBonePos.Y);
                    returnValueRad = GeomUtils.getAimAngleRad(mouseGlobal.X, mouseGlobal.Y, headDistantGlobalPoint.X, headDistantGlobalPoint.Y) - (float)GeomUtils.DegreeToRadian(90);
                }
                else
                {
                    headDistantGlobalPoint = new Vector2(cameraGlobalPos.X - gunArmBonePos.X, cameraGlobalPos.Y + gunArmBonePos.Y);
                    returnValueRad = GeomUtils.getAimAngleRad(headDistantGlobalPoint.X, headDistantGlobalPoint.Y, mouseGlobal.X, mouseGlobal.Y) - (float)GeomUtils.DegreeToRadian(90);
                }

                // Seated players get a limited aim range. Unflipped: the angle plus 90 is wrapped
                // into 0–360; values between 180 and 270 become 180 and values of 270 or more
                // become 0; then 90 is taken off again. Example: 120 degrees becomes 210, is
                // clamped to 180 and ends at 90; −60 becomes 30, is kept, and ends at −60, wrapped
                // to 300.
                if (IsSitting == true)
                {
                    double returnValueDeg = GeomUtils.RadianToDegree(returnValueRad);

                    // Flipped uses a 270 offset: after wrapping, values in (0, 90) become 360 and
                    // values in [90, 180) become 180 before the offset is removed. Example: −200
                    // becomes 70, is forced to 360, and ends at 90.
                    if (isFlipped == true)
                    {
                        returnValueDeg += 270;
                        if (returnValueDeg > 360)
                        {
                            returnValueDeg -= 360;
                        }
                        if (returnValueDeg < 0)
                        {
                            returnValueDeg += 360;
                        }

                        if (returnValueDeg > 0 && returnValueDeg < 90)
                        {
                            returnValueDeg = 360;
                        }
                        else if (returnValueDeg < 180 && returnValueDeg >= 90)
                        {
                            returnValueDeg = 180;
                        }

                        returnValueDeg -= 270;
                        if (returnValueDeg > 360)
                        {
                            returnValueDeg -= 360;
                        }
                        if (returnValueDeg < 0)
                        {
                            returnValueDeg += 360;
                        }
                    }
                    else
                    {
                        returnValueDeg += 90;
                        if (returnValueDeg > 360)
                        {
                            returnValueDeg -= 360;
                        }
                        if (returnValueDeg < 0)
                        {
                            returnValueDeg += 360;
                        }

                        if (returnValueDeg > 180 && returnValueDeg < 270)
                        {
                            returnValueDeg = 180;
                        }
                        else if (returnValueDeg > 180)
                        {
                            returnValueDeg = 0;
                        }

                        returnValueDeg -= 90;
                        if (returnValueDeg > 360)
                        {
                            returnValueDeg -= 360;
                        }
                        if (returnValueDeg < 0)
                        {
                            returnValueDeg += 360;
                        }

                    }

                    returnValueRad = (float)GeomUtils.DegreeToRadian(returnValueDeg);
                }

                return returnValueRad;
            }
        }

        /// <summary>
        /// returns the adjusted angle between our dest rotation and cur rotation taking into account rotation speed and time
        /// </summary>
        /// <param name="holdRotation"></param>
        /// <param name="destHoldRotation"></param>
        /// <returns></returns>
        public float CalculateHoldRotationEasing(float holdRotation, float destHoldRotation)
        {
            // When the mouse crossed sides this frame, both the field and the starting angle reset
            // to zero.
            if (_switchedSides == true)
            {
                _holdRotation = 0;
                holdRotation = 0;
            }

            float returnValueRad;
            //Otherwise we are going to track a point
            double holdRotDeg = GeomUtils.RadianToDegree(holdRotation);
            double destHoldRotDeg = GeomUtils.RadianToDegree(destHoldRotation);

            // The step is the speed per frame times the remaining gap as a share of a full turn,
            // so each frame covers a fixed fraction of what remains. Example: 16 ms frames give
            // fps 62.5; at 2000 the step is 32 × gap / 360, about 8.9% of the gap, so a 90 degree
            // gap moves 8 degrees. At the 5000 switch speed the fraction is about 22%.
            double rotDeg = GeomUtils.diffAngleDeg((float)holdRotDeg, (float)destHoldRotDeg);
            float rotationPercentageNeeded = (float)(rotDeg / 360.0);

            // fps is derived from the whole-millisecond part of the current frame's elapsed time.
            float fps = 1000f / SpaceGame._curGameTime.ElapsedGameTime.Milliseconds;
            float holdRotationSpeedDeg = _holdRotationSpeedDeg / fps * rotationPercentageNeeded;

            //dont overshoot the destination rotation
            if (Math.Abs(rotDeg) > Math.Abs(holdRotationSpeedDeg))
            {
                // The step is subtracted in diffAngleDeg's sign convention. The step only covers
                // the whole gap once the fraction reaches 1; at 2000 that takes a frame of 180 ms
                // or more, and then the destination is returned exactly.
                holdRotDeg -= holdRotationSpeedDeg;
                returnValueRad = (float)GeomUtils.DegreeToRadian(holdRotDeg);
            }
            else
            {
                returnValueRad = destHoldRotation;
            }

            return returnValueRad;
        }

        /// <summary>
        /// Target head angle. It uses the same aim calculation as the arm, but from the head bone
        /// and with a one-sided limit set by facing and crouch. Flipped: crouched aims are capped
        /// at 0.55 rad and standing aims floored at −0.45. Unflipped: crouched aims are floored at
        /// −0.55 and standing aims capped at 0.45.
        /// </summary>
        public float CalculateDestHeadRotation()
        {
            if (DisruptTime > 0)
            {
                return _destHeadRotation;
            }

            float returnValueRad;

            if (this != SpaceGame._playerEntity)
            {
                return _destHeadRotation;
            }

            Vector2 cameraGlobalPos = new Vector2(this.X  - _map._screenGameFieldPosition.X + this._animationOffsetX, this.Y - _map._screenGameFieldPosition.Y + this._animationOffsetY);
            TextureBounds headTextureBounds = _playerTextureDictionary.TextureCollection[_headTextureName];

            int boneTransformIndex = _animationPlayer.GetBoneTransformIndex(_headBoneName);

            BoneTransformation headBoneTransformation = _animationPlayer.BoneTransformations[boneTransformIndex];
            Vector2 headBonePos = headBoneTransformation.Position;


            Vector2 mouseGlobal = new Vector2((float)GameInput._currentMouseState.X, (float)GameInput._currentMouseState.Y);

            Vector2 headDistantGlobalPoint;

            if (isFlipped == true)
            {
                headDistantGlobalPoint = new Vector2(cameraGlobalPos.X + headBonePos.X, cameraGlobalPos.Y + headBonePos.Y);
                returnValueRad = GeomUtils.getAimAngleRad(mouseGlobal.X, mouseGlobal.Y, headDistantGlobalPoint.X, headDistantGlobalPoint.Y) - (float)GeomUtils.DegreeToRadian(90);
                if (isCrouched == true)
                {
                    if (returnValueRad > 0.55)
                    {
                        returnValueRad = 0.55f;
                    }
                }
                else
                {
                    if (returnValueRad < -0.45f)
                    {
                        returnValueRad = -0.45f;
                    }
                }
            }
            else
            {
                headDistantGlobalPoint = new Vector2(cameraGlobalPos.X - headBonePos.X, cameraGlobalPos.Y + headBonePos.Y);
                returnValueRad = GeomUtils.getAimAngleRad(headDistantGlobalPoint.X, headDistantGlobalPoint.Y, mouseGlobal.X, mouseGlobal.Y) - (float)GeomUtils.DegreeToRadian(90);
                if (isCrouched == true)
                {
                    if (returnValueRad < -0.55)
                    {
                        returnValueRad = -0.55f;
                    }
                }
                else
                {
                    if (returnValueRad > 0.45f)
                    {
                        returnValueRad = 0.45f;
                    }
                }
            }

            // Seated players then get the same range mapping as CalculateDestHoldRotation.
            if (IsSitting == true)
            {
                double returnValueDeg = GeomUtils.RadianToDegree(returnValueRad);

                if (isFlipped == true)
                {
                    returnValueDeg += 270;
                    if (returnValueDeg > 360)
                    {
                        returnValueDeg -= 360;
                    }
                    if (returnValueDeg < 0)
                    {
                        returnValueDeg += 360;
                    }

                    if (returnValueDeg > 0 && returnValueDeg < 90)
                    {
                        returnValueDeg = 360;
                    }
                    else if (returnValueDeg < 180 && returnValueDeg >= 90)
                    {
                        returnValueDeg = 180;
                    }

                    returnValueDeg -= 270;
                    if (returnValueDeg > 360)
                    {
                        returnValueDeg -= 360;
                    }
                    if (returnValueDeg < 0)
                    {
                        returnValueDeg += 360;
                    }
                }
                else
                {
                    returnValueDeg += 90;
                    if (returnValueDeg > 360)
                    {
                        returnValueDeg -= 360;
                    }
                    if (returnValueDeg < 0)
                    {
                        returnValueDeg += 360;
                    }

                    if (returnValueDeg > 180 && returnValueDeg < 270)
                    {
                        returnValueDeg = 180;
                    }
                    else if (returnValueDeg > 180)
                    {
                        returnValueDeg = 0;
                    }

                    returnValueDeg -= 90;
                    if (returnValueDeg > 360)
                    {
                        returnValueDeg -= 360;
                    }
                    if (returnValueDeg < 0)
                    {
                        returnValueDeg += 360;
                    }
                }

                returnValueRad = (float)GeomUtils.DegreeToRadian(returnValueDeg);
            }

            return returnValueRad;
        }

        /// <summary>
        /// Head easing uses the same fractional step as the arm, with a fixed 2500 degrees per
        /// second; a 16 ms frame closes about 11% of the gap.
        /// </summary>
        public float CalculateHeadRotationEasing(float headRotation, float destHeadRotation)
        {
            if (_switchedSides == true)
            {
                _headRotation = 0;
                headRotation = 0;
            }

            float returnValueRad;

            double headRotDeg = GeomUtils.RadianToDegree(headRotation);
            double destHeadRotDeg = GeomUtils.RadianToDegree(destHeadRotation);

            double headRotDiffDeg = GeomUtils.diffAngleDeg((float)headRotDeg, (float)destHeadRotDeg);
            float headRotationPercentageNeeded = (float)(headRotDiffDeg / 360.0);

            float fps = 1000f / SpaceGame._curGameTime.ElapsedGameTime.Milliseconds;

            if (Math.Abs(headRotDiffDeg) > (_headRotationSpeedDeg / fps * headRotationPercentageNeeded))
            {
                headRotDeg -= _headRotationSpeedDeg / fps * headRotationPercentageNeeded;
                returnValueRad = (float)GeomUtils.DegreeToRadian(headRotDeg);
            }
            else
            {
                returnValueRad = destHeadRotation;
            }

            return returnValueRad;
        }

        /// <summary>
        /// Sends the world mouse position only when it differs from the last value sent.
        /// HandleNetwork calls this at most every 200 ms.
        /// </summary>
        private void SendMousePositionIfChanged()
        {
            if (GlobalMouseX != _lastMouseX || GlobalMouseY != _lastMouseY)
            {
                SpaceGame._client.NEWSendPlayerMousePosition(this);
                _lastMouseX = GlobalMouseX;
                _lastMouseY = GlobalMouseY;
            }
        }

        public void ResetHeldItem()
        {
            if (_heldItem != null)
            {
                _heldItem.Reset();
            }
        }

        /// <summary>
        /// Updates the held item unless it is also an active quick-slot item, or an overriding
        /// quick-slot item owns the arm. The item's own Update may unequip it, hence the null check
        /// before attacks. A melee attack posture starts a directional swing animation. The laser
        /// origin is recalculated on every call, with or without an item.
        /// </summary>
        public void HandleHeldItem(GameTime gameTime)
        {
            if (_heldItem != null)
            {
                // Items that are also active quick-slot items are updated by HandleQuickSlots
                // instead.
                List<HeldItem> quickSlotHeldItems = NewHUD.ActiveQuickSlotItems;
                foreach (HeldItem hi in quickSlotHeldItems)
                {
                    if (hi == _heldItem)
                    {
                        return;
                    }
                }

                if (_quickSlotHeldItem != null)
                {
                    if (_quickSlotHeldItem.QuickSlotOverrides == true)
                    {
                        return;
                    }
                }

                _heldItem.HandleState(this);
                _heldItem.Update(gameTime, _map, this);

                // The item's Update can clear _heldItem through this player.
                if (_heldItem == null)
                {
                    return;
                }

                _heldItem.HandleAttacks(gameTime, this);

                // Melee swings are not started during respawner steps. The posture flag is only
                // consumed once the player stands still on the ground, so a swing requested while
                // moving waits.
                if (_heldItem is MeleeWeapon && _animationPlayer.CurrentAnimation != "respawnerStepUp" && _animationPlayer.CurrentAnimation != "respawnerStepDown")
                {
                    MeleeWeapon melee = (MeleeWeapon)_heldItem;
                    if (melee.AttackPosture == true)
                    {
                        if (this.isOnGround() == true && Math.Abs(this.VelX) < 0.5f)
                        {
                            // Same aim-to-degrees mapping as the look poses in Update: under 55
                            // swings up, over 125 swings down, anything else swings forward.
                            float holdRot = this.HoldRotation;
                            double holdRotDeg = GeomUtils.RadianToDegree(holdRot);
                            if (isFlipped == true)
                            {
                                holdRotDeg += 270;
                                holdRotDeg = 360 - holdRotDeg;
                            }
                            else
                            {
                                holdRotDeg += 90;
                            }

                            // Crouching always uses the crouch attack; seated players start no
                            // swing.
                            if (isCrouched == true)
                            {
                                _animationPlayer.TransitionToAnimation("manCrouchAttack", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                            }
                            else if (_isSitting == false)
                            {
                                //don't reset the swing because it may be in use my the down, up  and forwards animations
                                if (_animationPlayer.CurrentAnimation != "manAttackUp" && _animationPlayer.CurrentAnimation != "manAttackDown" && _animationPlayer.CurrentAnimation != "manAttackFwd")
                                {
                                    if (holdRotDeg < 55)
                                    {
                                        //up looking
                                        _animationPlayer.TransitionToAnimation("manAttackUp", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                    }
                                    else if (holdRotDeg > 125)
                                    {
                                        //down looking
                                        _animationPlayer.TransitionToAnimation("manAttackDown", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                    }
                                    else
                                    {
                                        //straight forward
                                        _animationPlayer.TransitionToAnimation("manAttackFwd", HOLD_ANGLE_UPDATE_THRESHHOLD_DEG);
                                    }
                                }
                            }

                            melee.AttackPosture = false;
                        }
                    }
                }
            }

            // Runs even with no held item, so the laser origin follows the bare forearm.
            _curLaserGlobalPos = CalculateLaserGlobalPos(_heldItem, false);
        }

        /// <summary>
        /// Calculates the global position of whatever item is currently equipped to the player
        /// </summary>
        /// <param name="heldItem"></param>
        /// <returns></returns>
        public Vector2 CalculateLaserGlobalPos(HeldItem heldItem, bool isOverride)
        {

            #region Calculate The Laser Point
            // With no item animation and no quick-slot item, the origin is the body's front
            // forearm bone, pulled back 12 pixels along the bone's angle and mirrored into world
            // space. Otherwise it comes from the arm in the item's hold animation, rotated by
            // HoldRotation about the front upper arm joint. isOverride skips the body case.
            if (!isOverride)
            {
                if (heldItem == null || heldItem.GetHoldAnimationPlayer().CurrentAnimation == null)
                {
                    if (_quickSlotHeldItem == null)
                    {
                        // The scale mirrors X when flipped and always negates Y. Transforming the
                        // negated bone position therefore subtracts bone X when unflipped, adds it
                        // when flipped, and adds bone Y as is, before the entity position and
                        // animation offset are added.
                        Matrix localTransform = Matrix.CreateScale(1.0f * (this.isFlipped == true ? -1 : 1), -1, 1);

                        int boneTransformIndex = _animationPlayer.GetBoneTransformIndex(armBone);
                        BoneTransformation lowerArmBoneTransformation = _animationPlayer.BoneTransformations[boneTransformIndex];
                        float lowerArmBoneAngle = lowerArmBoneTransformation.Rotation;

                        Vector2 unitV = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(lowerArmBoneAngle));
                        lowerArmBoneTransformation.Position.X = lowerArmBoneTransformation.Position.X - (unitV.X * 12);
                        lowerArmBoneTransformation.Position.Y = lowerArmBoneTransformation.Position.Y - (unitV.Y * 12);

                        Vector2 transformedPosition = Vector2.Transform(new Vector2(-lowerArmBoneTransformation.Position.X, -lowerArmBoneTransformation.Position.Y), localTransform);
                        Vector2 globalPosition = new Vector2();

                        globalPosition.X = transformedPosition.X + (this.X + this._animationOffsetX);
                        globalPosition.Y = transformedPosition.Y + (this.Y + this._animationOffsetY);

                        return globalPosition;
                    }
                }
            }

            int boneTransformIndex2 = _animationPlayer.GetBoneTransformIndex("frontUpperarm");
            BoneTransformation gunArmBoneTransformation = _animationPlayer.BoneTransformations[boneTransformIndex2];
            Vector2 gunArmBonePos = gunArmBoneTransformation.Position;

            // Shoulder position in world space: bone X is subtracted when unflipped and added when
            // flipped, the same convention as the body case.
            float aniXPos;
            float aniYPos = this.Y + this._animationOffsetY + gunArmBonePos.Y;
            float heldItemGlobalRotation = this.HoldRotation;

            if (!isFlipped)
            {
                aniXPos = this.X + this._animationOffsetX - gunArmBonePos.X;
            }
            else
            {
                aniXPos = this.X + this._animationOffsetX + gunArmBonePos.X;
            }

            // Mirrors first, then rotates by the hold angle, so the hand follows the aimed arm.
            Matrix globalTransform = Matrix.CreateScale(1.0f * (this.isFlipped == true ? -1 : 1), -1, 1) * Matrix.CreateRotationZ(heldItemGlobalRotation);

            HeldItem hi = heldItem;
            // With nothing held, the quick-slot item's hold animation supplies the arm.
            if (heldItem == null && _quickSlotHeldItem != null)
            {
                hi = _quickSlotHeldItem;
            }
            boneTransformIndex2 = hi.GetHoldAnimationPlayer().GetBoneTransformIndex(armBone);
            BoneTransformation lowerArmBoneTransformation2 = hi.GetHoldAnimationPlayer().BoneTransformations[boneTransformIndex2];
            float lowerArmBoneAngle2 = lowerArmBoneTransformation2.Rotation;

            #region temporary fix
            Vector2 unitV2 = GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(lowerArmBoneAngle2));
            lowerArmBoneTransformation2.Position.X = lowerArmBoneTransformation2.Position.X - (unitV2.X * 12);
            lowerArmBoneTransformation2.Position.Y = lowerArmBoneTransformation2.Position.Y - (unitV2.Y * 12);
            #endregion

            Vector2 transformedPosition2 = Vector2.Transform(new Vector2(-lowerArmBoneTransformation2.Position.X, -lowerArmBoneTransformation2.Position.Y), globalTransform);
            Vector2 laserPosition = new Vector2();

            laserPosition.X = transformedPosition2.X + aniXPos;
            laserPosition.Y = transformedPosition2.Y + aniYPos;

            return laserPosition;
            #endregion
        }

        /// <summary>
        /// Angle the wrist laser points along. It aims from the laser origin at the average of all
        /// targets that have a position, plus π. An active AI replaces that with its own center.
        /// With no positioned targets the angle falls back to the body forearm angle when bare
        /// handed, or to the aim angle otherwise. The result is wrapped by one turn into 0–2π.
        /// </summary>
        public float CalculateLaserGlobalRot(GameTime gameTime)
        {
            float xOfAllRots = 0;
            float yOfAllRots = 0;
            int xYCount = 0;
            int noCount = 0;
            foreach (LaserTarget target in _laserGlobalTargets)
            {
                // Targets without a position are counted separately, so the fallback below can
                // tell when none are usable.
                if (target._globalPos == Vector2.Zero)
                {
                    noCount++;
                    continue;
                }
                xOfAllRots += target._globalPos.X;
                yOfAllRots += target._globalPos.Y;
                xYCount++;
            }

            // When no target has a position this average is never used, because one of the
            // branches below always replaces the angle.
            float xAvg = xOfAllRots / xYCount;
            float yAvg = yOfAllRots / xYCount;

            float rotTowardsItem = GeomUtils.getAimAngleRad(_curLaserGlobalPos.X, _curLaserGlobalPos.Y, xAvg, yAvg);
            rotTowardsItem += 3.1415927f;
            int boneTransformIndex;
            BoneTransformation armBone;

            if (_aiEntity.IsActive == true)
            {
                rotTowardsItem = GeomUtils.getAimAngleRad(_curLaserGlobalPos.X, _curLaserGlobalPos.Y, _aiEntity._aiCenter.X, _aiEntity._aiCenter.Y) + 3.1415927f;
            }
            else if (_laserGlobalTargets.Count - noCount <= 0)
            {
                if (_heldItem == null)
                {
                    boneTransformIndex = _animationPlayer.GetBoneTransformIndex("frontForearm");
                    armBone = _animationPlayer.BoneTransformations[boneTransformIndex];
                    float setAngle = armBone.Rotation;
                    rotTowardsItem = setAngle;
                    if (isFlipped == false)
                    {
                        rotTowardsItem *= -1;
                    }
                }
                else
                {
                    // Bare handed: the forearm angle, negated when unflipped. Holding an item:
                    // PointRotation + 90 degrees, minus π when unflipped.
                    rotTowardsItem = PointRotation + (float)GeomUtils.DegreeToRadian(90);
                    if (isFlipped == false)
                    {
                        rotTowardsItem -= 3.1415927f;
                    }
                }
            }

            // A single wrap suffices only for angles less than one turn outside the range.
            float twoPi = 6.2831853072f;
            if (rotTowardsItem > twoPi)
            {
                rotTowardsItem -= twoPi;
            }
            if (rotTowardsItem < 0)
            {
                rotTowardsItem += twoPi;
            }

            // Both exits return the same angle; the later one also leaves _pointingAt true.
            if (this._justFlipped == true)
            {
                return rotTowardsItem;
            }

            float diff = GeomUtils.diffAngleDeg(_curLaserRot, rotTowardsItem);
            float toMove = ((float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000) * _laserRotPerSecondRad;

            _pointingAt = false;
            float retRot = rotTowardsItem;
            _pointingAt = true;
            return retRot;
        }

        public void UpdateLasers()
        {
        }

        /// <summary>
        /// Draws one additive beam per positioned target, starting 5 pixels behind the laser origin
        /// along the current laser angle. Each color also picks the wrist tool rectangle that Draw
        /// uses; WHITE draws in cyan and keeps the previous rectangle. It begins and ends its own
        /// SpriteBatch, so it must be called outside any other Begin/End pair.
        /// </summary>
        public void DrawAndUpdateLasers(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            Vector2 _laserGlobalPosAtSideOfGun = _curLaserGlobalPos - (GeomUtils.angleDegToVector(GeomUtils.RadianToDegree(_curLaserRot)) * 5);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            foreach (LaserTarget target in _laserGlobalTargets)
            {
                Color laserColor = Color.White;

                switch (target._laserType)
                {
                    case LaserType.RED:
                        laserColor = Color.Red;
                        _lastLaserBounds = _redLaserBounds;
                        break;
                    case LaserType.CYAN:
                        laserColor = Color.Cyan;
                        _lastLaserBounds = _blueLaserBounds;
                        break;
                    case LaserType.GREEN:
                        laserColor = Color.Green;
                        _lastLaserBounds = _greenLaserBounds;
                        break;
                    case LaserType.YELLOW:
                        laserColor = Color.Yellow;
                        _lastLaserBounds = _yellowLaserBounds;
                        break;
                    case LaserType.WHITE:
                        laserColor = Color.Cyan;
                        break;
                }

                if (target._globalPos != Vector2.Zero)
                {
                    DrawLaser(spriteBatch, screenGameFieldPosition,
                    _laserGlobalPosAtSideOfGun, target._globalPos,
                    laserColor);
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Stretches the laser sprite from start to end. The origin is the sprite's top center, the
        /// rotation is the aim plus π, and the Y scale is distance over sprite height: a 300-pixel
        /// beam with a 10-pixel sprite uses 30. The camera offset is subtracted to get screen
        /// space.
        /// </summary>
        public void DrawLaser(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Vector2 startPoint, Vector2 endPoint, Color color)
        {
            double distance = GeomUtils.distance(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
            float laserRot = GeomUtils.getAimAngleRad(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);

            spriteBatch.Draw(_effectsTexture, new Vector2(startPoint.X - screenGameFieldPosition.X,
                startPoint.Y - screenGameFieldPosition.Y), _laserBounds,
                color, laserRot + (float)Math.PI, new Vector2(_laserBounds.Width / 2, 0),
                new Vector2(1, (float)distance / (float)_laserBounds.Height), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Chooses which quick-slot item, if any, takes the arm this frame and queues it through
        /// EquipQuickSlotHeldItem. The chosen item is marked as displaying, and the local player
        /// then updates every quick-slot item on the HUD.
        /// </summary>
        public void HandleQuickSlots(GameTime gameTime)
        {
            foreach (HeldItem hi in _activeQuickSlotHeldItems)
            {
                hi.QuickDisplaying = false;
            }

            HeldItem firstHeldItem = null;
            // Bare handed, the choice is the first overriding item, or the last item when none
            // override: [A, B overriding, C] gives B, and [A, B] gives B. While holding something
            // only overriding items qualify, and the last of them wins.
            if (_heldItem == null && _nextHeldItem == null)
            {
                //only replace the quickslotheld item if the player is completely bare handed.
                foreach (HeldItem hi in _activeQuickSlotHeldItems)
                {
                    if (firstHeldItem == null)
                    {
                        firstHeldItem = hi;
                        continue;
                    }

                    //loop elements keep overriding the last loop element
                    if (firstHeldItem.QuickSlotOverrides == false)
                    {
                        firstHeldItem = hi;
                    }
                }
            }
            else
            {
                foreach (HeldItem hi in _activeQuickSlotHeldItems)
                {
                    if (hi.QuickSlotOverrides == true)
                    {
                        firstHeldItem = hi;
                    }
                }
            }

            // With no candidate the quick slot is cleared, but only when something is active or
            // queued, so the request is not repeated every frame.
            if (firstHeldItem == null)
            {
                if (_quickSlotHeldItem != null || _nextQuickSlotHeldItem != null)
                {
                    EquipQuickSlotHeldItem(null);
                }
            }
            else if (_quickSlotHeldItem != firstHeldItem && _nextQuickSlotHeldItem != firstHeldItem)
            {
                // Queues the candidate only when it is neither the current item nor already
                // queued.
                EquipQuickSlotHeldItem(firstHeldItem);
            }

            if (firstHeldItem != null)
            {
                firstHeldItem.QuickDisplaying = true;
            }

            if (this == SpaceGame._playerEntity)
            {
                List<HeldItem> quickSlotHeldItems = NewHUD.ActiveQuickSlotItems;

                foreach (HeldItem hi in quickSlotHeldItems)
                {
                    hi.UpdateQuickSlot(gameTime, _map, SpaceGame._playerEntity);
                }
            }

            // An overriding quick-slot item moves the laser origin to its own arm, replacing the
            // value HandleHeldItem computed.
            if (_quickSlotHeldItem != null)
            {
                if (_quickSlotHeldItem.QuickSlotOverrides == true)
                {
                    _curLaserGlobalPos = CalculateLaserGlobalPos(_quickSlotHeldItem, true);
                }
            }
        }

        /// <summary>
        /// Lands a falling player on items that can be stood on from above. For each such item near
        /// the current chunk, it walks this frame's fall one pixel at a time from the start
        /// position and checks every bottom point against the item's rough bounds. On a hit the
        /// feet snap onto the item's top. Optional platforms are skipped while holding down, which
        /// lets the player drop through them.
        /// </summary>
        public void HandleBottomOnlyCollisions(Vector2 startPosition)
        {
            if (this.CurChunk == null)
            {
                return;
            }

            // Pixels fallen this frame, rounded up: Y going from 100.0 to 106.2 gives 7 steps.
            int displace = (int)Math.Ceiling(Y - startPosition.Y);
            IntPoint[] bottomPoints = getBottomPoints();
            List<InventoryItem> physicalItemsNearby = this.CurChunk.NearbyItems;

            foreach (InventoryItem item in physicalItemsNearby)
            {
                if (item.StandOn == false)
                {
                    continue;
                }

                if (item.StandOnOptional == true && this.HoldingDown == true)
                {
                    continue;
                }

                bool isItemAboveOutsideOfBoundingBox = false;

                //dont bypass pixel perfect collision.  Travel step by step in the direction to also make sure youre not skipping anything bad.
                for (int i = 1; i <= displace; i++)
                {
                    // Feet height at this step, taken from the first bottom point's offset. If it
                    // is already more than 3 pixels below the item's top, the feet started
                    // underneath the item and the item is skipped. Example: start Y 100 with a
                    // bottom offset of 112 checks 213 at step 1. An item topped at 205 gives 8 and
                    // is skipped; one topped at 212 gives 1 and is tested.
                    float heightToCheckFor = startPosition.Y + i + bottomPoints[0].Y;
                    float invertedHeight = heightToCheckFor - item.Y;

                    if (invertedHeight > 3)
                    {
                        isItemAboveOutsideOfBoundingBox = true;
                        break;
                    }

                    foreach (IntPoint point in bottomPoints)
                    {
                        Vector2 curPos = new Vector2(X + point.X, heightToCheckFor);

                        if (item.IsPointWithinRoughBoundingBox(curPos))
                        {
                            // The feet rest on the item's top edge and vertical velocity stops.
                            Y = item.Y - (Height);
                            VelY = 0;
                            this.SetOnGround(true);
                            _wasInAir = (isOnGround() == false);

                            Collided("bottom", _map);

                            break;
                        }
                    }

                    if (_isOnGround == true)
                    {
                        break;
                    }
                }

                // Stops scanning further items once the player has landed on one that was not
                // skipped.
                if (isItemAboveOutsideOfBoundingBox == false && _isOnGround == true)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Handles body contact with mobs within 500 pixels of the center. Falling onto an ant with
        /// the dense stomp points deals it 5 damage and bounces the player away. Touching a crawler
        /// with the bottom points deals the player 20 damage, knocks them back and disrupts them
        /// for 200 ms. Nothing happens while dying, and only stomps can happen while disrupted.
        /// </summary>
        public void HandleEntityCollisions()
        {
            if (this.CurChunk == null)
            {
                return;
            }

            if (Dying == false)
            {

                IntPoint[] bottomPoints = getBottomPoints();

                List<IntPoint> allPoints = new List<IntPoint>();
                allPoints.AddRange(getLeftPoints());
                allPoints.AddRange(getRightPoints());
                allPoints.AddRange(getTopPoints());
                allPoints.AddRange(bottomPoints);

                List<LivingEntity> eligibleMobs = new List<LivingEntity>();

                float playerX = X + (Width / 2);
                float playerY = Y + (Height / 2);
                foreach (LivingEntity mob in this.CurChunk.NearbyMobs)
                {
                    float mobX = mob.X + (mob.Width / 2);
                    float mobY = mob.Y + (mob.Height / 2);

                    if (GeomUtils.isWithin(playerX, playerY, mobX, mobY, 500) == true)
                    {
                        eligibleMobs.Add(mob);
                    }
                }

                bool hitEnt = false;
                // A player who is already disrupted does not take another crawler hit.
                if (DisruptTime <= 0)
                {
                    foreach (LivingEntity curMob in eligibleMobs)
                    {
                        if (curMob.Dying == false)
                        {
                            bool isMobHitOnByFeet = false;
                            if (curMob is NewAnt)
                            {
                                NewAnt crawler = (NewAnt)curMob;

                                foreach (IntPoint point in this._extendedBottomPoints)
                                {
                                    if (crawler.IsPointColliding((int)(this.X + point.X), (int)(this.Y + point.Y)) && this.VelY > 0)
                                    {
                                        crawler.DealDamage(5, this);
                                        isMobHitOnByFeet = true;

                                        Vector2 mobOrigin = new Vector2(curMob.X + (curMob.Width / 2), curMob.Y + (curMob.Height / 2));
                                        Vector2 playerOrigin = new Vector2(this.X + (this.Width / 2), this.Y + (this.Height / 2));
                                        // Knockback points from the mob's center toward the
                                        // player's at speed 10; the vertical part is halved for
                                        // stomps and scaled by 0.75 for crawler hits.
                                        float angleRad = GeomUtils.getAimAngleRad(mobOrigin.X, mobOrigin.Y, playerOrigin.X, playerOrigin.Y);
                                        float angleDeg = (float)GeomUtils.RadianToDegree(angleRad);

                                        Vector2 direction = GeomUtils.angleDegToVector(angleDeg);

                                        this.Velocity = direction * 10f;
                                        this.VelY = this.Velocity.Y * 0.5f;

                                        break;
                                    }
                                }

                                // A stomped ant is not also checked for contact damage this frame.
                                if (isMobHitOnByFeet == true)
                                {
                                    continue;
                                }
                            }

                            foreach (IntPoint point in bottomPoints)
                            {
                                if (curMob is SpriteAnimatedDynamicEntity)
                                {
                                    SpriteAnimatedDynamicEntity dynEnt = (SpriteAnimatedDynamicEntity)curMob;

                                    if (curMob is Crawler && dynEnt.IsPointColliding((int)(this.X + point.X), (int)(this.Y + point.Y)))
                                    {
                                        hitEnt = true;

                                        Vector2 mobOrigin = new Vector2(curMob.X + (curMob.Width / 2), curMob.Y + (curMob.Height / 2));
                                        Vector2 playerOrigin = new Vector2(this.X + (this.Width / 2), this.Y + (this.Height / 2));
                                        float angleRad = GeomUtils.getAimAngleRad(mobOrigin.X, mobOrigin.Y, playerOrigin.X, playerOrigin.Y);
                                        float angleDeg = (float)GeomUtils.RadianToDegree(angleRad);

                                        Vector2 direction = GeomUtils.angleDegToVector(angleDeg);

                                        this.Velocity = direction * 10f;
                                        this.VelY = this.Velocity.Y * 0.75f;

                                        this.DealDamage(20, curMob);
                                        this.DisruptTime = 200;

                                        break;
                                    }
                                }
                            }

                            // The first crawler hit ends the checks for this frame.
                            if (hitEnt == true)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts dying. The input flags are cleared. On the server all inventory and equipment
        /// drop into the world, the slots are emptied and the death is sent to clients. Movement
        /// stops and a 5000 ms dying timer starts; HandleDying plays the die animation once the
        /// player is on the ground.
        /// </summary>
        protected override void StartDeath()
        {
            Dying = true;
            this.HoldingCrouch = false;
            this.HoldingSpace = false;
            this.MovingLeft = false;
            this.MovingRight = false;

            if (SpaceGame._server._serverRunning == true)
            {
                //Instant drop objects in inventory
                int invLen = _inventory.Contents.Count;

                // Walks backwards so removing an item does not skip the next one.
                for (int i = invLen - 1; i >= 0; i--)
                {
                    InventoryItem item = _inventory.Contents[i];
                    PopItem(item);
                    _inventory.RemoveItem(item);
                }

                //Instant drop objects in equipment
                List<InventoryItem> allEquipment = SpaceGame._hud._equipWindow.GetAllEquipment();

                foreach (InventoryItem item in allEquipment)
                {
                    PopItem(item);
                }

                this._equippedArms = null;
                this._equippedBack = null;
                this._equippedBelt = null;
                this._equippedBoot = null;
                this._equippedGlove = null;
                this._equippedHat = null;
                this._equippedHelmet = null;
                this._equippedLeg = null;
                this._equippedPants = null;
                this._equippedShirt = null;
                this._equippedShoes = null;
                this._equippedTorso = null;

                // The equip window is cleared after its items have been dropped, keeping the HUD
                // in step with the nulled fields.
                SpaceGame._hud._equipWindow.ClearAllEquipment();
                SpaceGame._server.SendRemotePlayerDeath(this);
            }

            Direction = 0;
            Speed = 0;
            VelX = 0;

            _dieTimeRemaining = 5000;
        }

        /// <summary>
        /// Plays the die animation once, after the player is on the ground and any blend has
        /// finished.
        /// </summary>
        protected override void HandleDying(GameTime gameTime)
        {
            base.HandleDying(gameTime);

            if (_isOnGround == true && _animationPlayer.CurrentAnimation != "die" && _animationPlayer.Transitioning == false)
            {
                _animationPlayer.TransitionToAnimation("die", 0.5f);
            }
        }

        /// <summary>
        /// Refreshes nearby chunks and static lighting whenever the player changes chunk. A process
        /// that is not running the server then requests the three chunks along the leading edge of
        /// the move: moving right asks for column X+1 at rows Y−1, Y and Y+1. Only one edge is
        /// requested per call, horizontal moves are checked first, and the first entry, with no old
        /// chunk, takes the left column.
        /// </summary>
        public override void EnteredChunk(Chunk newChunk, bool activateChunk)
        {
            Chunk oldChunk = this.CurChunk;
            base.EnteredChunk(newChunk, activateChunk);

            this.NearbyChunks = _map.GetChunkAndSurroundingChunks(this.CurGlobalCenter);

            // Chooses colored or plain static lighting from the map's global setting.
            if (Map._coloredLighting == true)
            {
                _map.RefreshStaticColoredLighting(this, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            }
            else
            {
                _map.RefreshStaticLighting(this, SpaceGame.SCREEN_WIDTH, SpaceGame.SCREEN_HEIGHT);
            }

            if (SpaceGame._server._serverRunning == false)
            {
                Client client = SpaceGame._client;

                if (oldChunk == null || newChunk.X < oldChunk.X)
                {
                    client.RequestChunk(this, this.CurChunkLoc.X - 1, this.CurChunkLoc.Y - 1);
                    client.RequestChunk(this, this.CurChunkLoc.X - 1, this.CurChunkLoc.Y);
                    client.RequestChunk(this, this.CurChunkLoc.X - 1, this.CurChunkLoc.Y + 1);
                }
                else if (oldChunk == null || newChunk.X > oldChunk.X)
                {
                    client.RequestChunk(this, this.CurChunkLoc.X + 1, this.CurChunkLoc.Y - 1);
                    client.RequestChunk(this, this.CurChunkLoc.X + 1, this.CurChunkLoc.Y);
                    client.RequestChunk(this, this.CurChunkLoc.X + 1, this.CurChunkLoc.Y + 1);
                }
                else if (oldChunk == null || newChunk.Y < oldChunk.Y)
                {
                    client.RequestChunk(this, this.CurChunkLoc.X - 1, this.CurChunkLoc.Y - 1);
                    client.RequestChunk(this, this.CurChunkLoc.X, this.CurChunkLoc.Y - 1);
                    client.RequestChunk(this, this.CurChunkLoc.X + 1, this.CurChunkLoc.Y - 1);
                }
                else if (oldChunk == null || newChunk.Y > oldChunk.Y)
                {
                    client.RequestChunk(this, this.CurChunkLoc.X - 1, this.CurChunkLoc.Y + 1);
                    client.RequestChunk(this, this.CurChunkLoc.X, this.CurChunkLoc.Y + 1);
                    client.RequestChunk(this, this.CurChunkLoc.X + 1, this.CurChunkLoc.Y + 1);
                }
            }
        }

        #region Networking

        /// <summary>
        /// Sends spatial and input state at once when SendStateUpdate is raised, otherwise every
        /// 1000 ms. Sends the mouse position at most every 200 ms, and only when it changed. The
        /// interval timers subtract rather than reset, keeping the remainder: 1010 ms accumulated
        /// sends and leaves 10.
        /// </summary>
        public void HandleNetwork(GameTime gameTime)
        {
            if (SendStateUpdate == true)
            {
                SendStateUpdate = false;
                _curNetworkSpatialUpdateTime = 0;
                SpaceGame._client.NEWSendPlayerSpatialStateAndInputState(this);
            }
            else
            {
                _curNetworkSpatialUpdateTime += gameTime.ElapsedGameTime.Milliseconds;
                if (_curNetworkSpatialUpdateTime >= NETWORK_SPATIAL_UPDATE_TIME)
                {
                    _curNetworkSpatialUpdateTime -= NETWORK_SPATIAL_UPDATE_TIME;
                    SpaceGame._client.NEWSendPlayerSpatialStateAndInputState(this);
                }
            }

            _curNetworkLookUpdateTime += gameTime.ElapsedGameTime.Milliseconds;
            if (_curNetworkLookUpdateTime >= NETWORK_LOOK_UPDATE_TIME)
            {
                _curNetworkLookUpdateTime -= NETWORK_LOOK_UPDATE_TIME;
                SendMousePositionIfChanged();
            }
        }

        /// <summary>
        /// Full snapshot for creating a remote copy: id, X, Y, the seven equipment type ints, then
        /// the held item or a single int 0. NetworkDeserializePlayer reads the fields in the same
        /// order.
        /// </summary>
        public void NetworkSerializePlayer(NetOutgoingMessage outmsg)
        {
            outmsg.Write(_playerId);
            outmsg.Write(this.X);
            outmsg.Write(this.Y);

            NetworkSerializeEquipment(outmsg);

            if (this._heldItem == null)
            {
                outmsg.Write(0);
                return;
            }

            InventoryItemHandler.NetworkSerializeInventoryItem(outmsg, this._heldItem);
        }

        /// <summary>
        /// Builds a remote copy at 37 × 112. A received item that is not a held item leaves it bare
        /// handed. The queued-swap path is used without sending anything back, and PooBrain is set
        /// so its drawn position is smoothed.
        /// </summary>
        public static PlayerEntity NetworkDeserializePlayer(NetIncomingMessage inmsg)
        {
            int playerId = inmsg.ReadInt32();
            float playerX = inmsg.ReadFloat();
            float playerY = inmsg.ReadFloat();

            PlayerEntity otherPlayer = new PlayerEntity(playerX, playerY, 37, 112);
            otherPlayer.PlayerId = playerId;

            otherPlayer.NetworkDeserializeEquipment(inmsg);

            InventoryItem item = InventoryItemHandler.NetworkDeSerializeInventoryItem(inmsg);

            if (item is HeldItem)
            {
                HeldItem heldItem = (HeldItem)item;
                otherPlayer.EquipHeldItem(heldItem, false);
            }
            else
            {
                otherPlayer.EquipHeldItem(null, false);
            }

            otherPlayer.PooBrain = true;
            return otherPlayer;
        }

        /// <summary>
        /// Four floats; NetworkDeserializeSpatialState must read them in this order.
        /// </summary>
        public void NetworkSerializeSpatialState(NetOutgoingMessage outmsg)
        {
            outmsg.Write(this.X);
            outmsg.Write(this.Y);
            outmsg.Write(this.VelX);
            outmsg.Write(this.VelY);
        }

        public void NetworkDeserializeSpatialState(NetIncomingMessage inmsg)
        {
            this.X = inmsg.ReadFloat();
            this.Y = inmsg.ReadFloat();
            this.VelX = inmsg.ReadFloat();
            this.VelY = inmsg.ReadFloat();
        }

        /// <summary>
        /// Seven booleans whose order NetworkDeserializeInputState mirrors.
        /// </summary>
        public void NetworkSerializeInputState(NetOutgoingMessage outmsg)
        {
            outmsg.Write(MovingLeft);
            outmsg.Write(MovingRight);
            outmsg.Write(HoldingRun);
            outmsg.Write(HoldingCrouch);

            outmsg.Write(LeftMouseDown);
            outmsg.Write(RightMouseDown);

            outmsg.Write(HoldingDown);
        }

        public void NetworkDeserializeInputState(NetIncomingMessage inmsg)
        {
            this.MovingLeft = inmsg.ReadBoolean();
            this.MovingRight = inmsg.ReadBoolean();
            this.HoldingRun = inmsg.ReadBoolean();
            this.HoldingCrouch = inmsg.ReadBoolean();
            this.LeftMouseDown = inmsg.ReadBoolean();
            this.RightMouseDown = inmsg.ReadBoolean();
            this.HoldingDown = inmsg.ReadBoolean();
        }

        /// <summary>
        /// Writes the helmet, torso, leg, boot, glove, arm and back item types in that order, 0 for
        /// an empty slot. Only these seven slots travel over the network.
        /// </summary>
        public void NetworkSerializeEquipment(NetOutgoingMessage outmsg)
        {
            if (_equippedHelmet != null)
            {
                outmsg.Write((int)_equippedHelmet.NewInventoryItemType);
            }
            else
            {
                outmsg.Write((int)0);
            }

            if (_equippedTorso != null)
            {
                outmsg.Write((int)_equippedTorso.NewInventoryItemType);
            }
            else
            {
                outmsg.Write((int)0);
            }

            if (_equippedLeg != null)
            {
                outmsg.Write((int)_equippedLeg.NewInventoryItemType);
            }
            else
            {
                outmsg.Write((int)0);
            }

            if (_equippedBoot != null)
            {
                outmsg.Write((int)_equippedBoot.NewInventoryItemType);
            }
            else
            {
                outmsg.Write((int)0);
            }

            if (_equippedGlove != null)
            {
                outmsg.Write((int)_equippedGlove.NewInventoryItemType);
            }
            else
            {
                outmsg.Write((int)0);
            }

            if (_equippedArms != null)
            {
                outmsg.Write((int)_equippedArms.NewInventoryItemType);
            }
            else
            {
                outmsg.Write((int)0);
            }

            if (_equippedBack != null)
            {
                outmsg.Write((int)_equippedBack.NewInventoryItemType);
            }
            else
            {
                outmsg.Write((int)0);
            }
        }

        /// <summary>
        /// Reads seven slot ints in the written order, the back slot's int last.
        /// </summary>
        public void NetworkDeserializeEquipment(NetIncomingMessage inmsg)
        {
            InventoryItemType helmetItemType = (InventoryItemType)inmsg.ReadInt32();
            InventoryItemType torsoItemType = (InventoryItemType)inmsg.ReadInt32();
            InventoryItemType legItemType = (InventoryItemType)inmsg.ReadInt32();
            InventoryItemType bootItemType = (InventoryItemType)inmsg.ReadInt32();
            InventoryItemType gloveItemType = (InventoryItemType)inmsg.ReadInt32();
            InventoryItemType armItemType = (InventoryItemType)inmsg.ReadInt32();
            InventoryItemType backItemType = (InventoryItemType)inmsg.ReadInt32();

            // Applied in the same slot order they were read.
            EquipNewOrUnequip(helmetItemType, EquipSlot.HELMET);
            EquipNewOrUnequip(torsoItemType, EquipSlot.TORSO);
            EquipNewOrUnequip(legItemType, EquipSlot.LEG);
            EquipNewOrUnequip(bootItemType, EquipSlot.BOOT);
            EquipNewOrUnequip(gloveItemType, EquipSlot.GLOVE);
            EquipNewOrUnequip(armItemType, EquipSlot.ARM);
            EquipNewOrUnequip(backItemType, EquipSlot.BACK);
        }

        /// <summary>
        /// Creates a fresh item of the given type and equips it without sending an update. When no
        /// item comes back for the type, the slot is cleared. An item that is not armor changes
        /// nothing.
        /// </summary>
        private void EquipNewOrUnequip(InventoryItemType itemType, EquipSlot equipSlot)
        {
            InventoryItem equipItem = InventoryItemHandler.GetNewItemByItemType(itemType);
            if (equipItem != null)
            {
                if (equipItem is ArmorItem)
                {
                    ArmorItem armor = equipItem as ArmorItem;
                    armor.equipPlayer(this, false);
                }
            }
            else
            {
                UnequipSlot(equipSlot);
            }
        }

        #endregion

        #region Bone Detection
        /// <summary>
        /// Finds which body bone covers a world point, to the pixel. The point is moved into rig
        /// space, mirrored when flipped, then into each bone's texture space by removing the bone
        /// offset and its rotation about the texture origin. Inside the texture rectangle one texel
        /// is read back, and the first bone with a non-transparent texel that is not an arm bone is
        /// returned; otherwise null.
        /// </summary>
        public override Bone GetBoneAtPoint(Vector2 globalPoint)
        {
            Animation currentAnimation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];

            if (currentAnimation != null)
            {
                Keyframe keyframe = currentAnimation.Keyframes[0];  //the first keyframe often contains all the information necessary for the offset
                if (keyframe != null)
                {
                    foreach (Bone bone in keyframe.Bones)
                    {
                        int textureIndex = bone.TextureIndex;
                        TextureEntry textureEntry = currentAnimation.Textures[textureIndex];
                        int transformIndex = _animationPlayer.GetBoneTransformIndex(bone.Name);
                        BoneTransformation transformation = _animationPlayer.BoneTransformations[transformIndex];
                        TextureBounds origin = textureEntry.TextureBounds;

                        //adjust to the players position as this is relative to the player
                        Vector2 playerGlobalPoint = new Vector2(globalPoint.X - this.X - this._animationOffsetX, globalPoint.Y - this.Y - this._animationOffsetY);

                        // Mirrors X to match the flipped rig before comparing with bone positions.
                        if (isFlipped == true)
                        {
                            playerGlobalPoint.X = (-playerGlobalPoint.X);
                        }

                        // Bone order and texture come from the first keyframe, while positions and
                        // rotations come from the current transforms.
                        Vector2 yFlip = new Vector2(playerGlobalPoint.X - transformation.Position.X + origin.Origin.X, playerGlobalPoint.Y - transformation.Position.Y + origin.Origin.Y);
                        Vector2 rotatedPoint = GeomUtils.rotatePoint(yFlip, origin.Origin, -transformation.Rotation);

                        if (rotatedPoint.X > 0 && rotatedPoint.X < origin.Location.Width && rotatedPoint.Y > 0 && rotatedPoint.Y < origin.Location.Height)
                        {
                            // Reads the single texel under the point from mip level 0 of the
                            // texture.
                            uint[] c = new uint[1];
                            textureEntry.Texture.GetData(0, new Rectangle((int)(origin.Location.X + rotatedPoint.X), (int)(origin.Location.Y + rotatedPoint.Y), 1, 1), c, 0, 1);

                            // Unpacks the packed texel with the top byte as alpha; the check below
                            // passes for any nonzero alpha byte.
                            Color pointColor = new Color((float)((c[0] & 0x000000FF) >> 0), (float)((c[0] & 0x0000FF00) >> 8), (float)((c[0] & 0x00FF0000) >> 16), (float)((c[0] & 0xFF000000) >> 24));

                            if (pointColor.A > 0 && _excludeBones.Contains(bone.Name) == false)
                            {
                                return bone;
                            }
                        }

                    }

                }
            }

            return null;

        }
        #endregion



        #region Draw

        /// <summary>
        /// Stores the armor in its slot's field only when its runtime type matches that slot; a
        /// mismatch leaves the slot unchanged. Defense is recalculated afterwards either way.
        /// </summary>
        public void EquipArmor(ArmorItem armor, EquipSlot equipSlot)
        {
            switch (equipSlot)
            {
                case EquipSlot.HELMET:
                    {
                        if (armor is HelmetArmor)
                        {
                            HelmetArmor helmetArmor = armor as HelmetArmor;
                            _equippedHelmet = helmetArmor;
                        }
                    }
                    break;
                case EquipSlot.TORSO:
                    {
                        if (armor is TorsoArmor)
                        {
                            TorsoArmor torsoArmor = armor as TorsoArmor;
                            _equippedTorso = torsoArmor;
                        }
                    }
                    break;
                case EquipSlot.LEG:
                    {
                        if (armor is LegArmor)
                        {
                            LegArmor legArmor = armor as LegArmor;
                            _equippedLeg = legArmor;
                        }
                    }
                    break;
                case EquipSlot.BOOT:
                    {
                        if (armor is BootArmor)
                        {
                            BootArmor bootArmor = armor as BootArmor;
                            _equippedBoot = bootArmor;
                        }
                    }
                    break;
                case EquipSlot.GLOVE:
                    {
                        if (armor is GloveArmor)
                        {
                            GloveArmor gloveArmor = armor as GloveArmor;
                            _equippedGlove = gloveArmor;
                        }
                    }
                    break;
                case EquipSlot.ARM:
                    {
                        if (armor is ArmArmor)
                        {
                            ArmArmor armArmor = armor as ArmArmor;
                            _equippedArms = armArmor;
                        }
                    }
                    break;
                case EquipSlot.BACK:
                    {
                        if (armor is BackArmor)
                        {
                            BackArmor backArmor = armor as BackArmor;
                            _equippedBack = backArmor;
                        }
                    }
                    break;

                case EquipSlot.HAT:
                    {
                        if (armor is HatClothing)
                        {
                            HatClothing hatClothing = armor as HatClothing;
                            _equippedHat = hatClothing;
                        }
                    }
                    break;

                case EquipSlot.SHIRT:
                    {
                        if (armor is ShirtClothing)
                        {
                            ShirtClothing shirtClothing = armor as ShirtClothing;
                            _equippedShirt = shirtClothing;
                        }
                    }
                    break;

                case EquipSlot.PANTS:
                    {
                        if (armor is PantsClothing)
                        {
                            PantsClothing pantsClothing = armor as PantsClothing;
                            _equippedPants = pantsClothing;
                        }
                    }
                    break;

                case EquipSlot.SHOES:
                    {
                        if (armor is ShoesClothing)
                        {
                            ShoesClothing shoesClothing = armor as ShoesClothing;
                            _equippedShoes = shoesClothing;
                        }
                    }
                    break;

                case EquipSlot.BELT:
                    {
                        if (armor is BeltClothing)
                        {
                            BeltClothing beltClothing = armor as BeltClothing;
                            _equippedBelt = beltClothing;
                        }
                    }
                    break;
            }

            CalculateDamageReduction();
        }

        /// <summary>
        /// Empties a body slot; MEG slots are not handled here. Defense is recalculated afterwards.
        /// </summary>
        public void UnequipSlot(EquipSlot equipSlot)
        {
            switch (equipSlot)
            {
                case EquipSlot.HELMET:
                    _equippedHelmet = null;
                    break;
                case EquipSlot.TORSO:
                    _equippedTorso = null;
                    break;
                case EquipSlot.LEG:
                    _equippedLeg = null;
                    break;
                case EquipSlot.BOOT:
                    _equippedBoot = null;
                    break;
                case EquipSlot.GLOVE:
                    _equippedGlove = null;
                    break;
                case EquipSlot.ARM:
                    _equippedArms = null;
                    break;
                case EquipSlot.BACK:
                    _equippedBack = null;
                    break;

                case EquipSlot.HAT:
                    _equippedHat = null;
                    break;
                case EquipSlot.SHIRT:
                    _equippedShirt = null;
                    break;
                case EquipSlot.PANTS:
                    _equippedPants = null;
                    break;
                case EquipSlot.SHOES:
                    _equippedShoes = null;
                    break;
                case EquipSlot.BELT:
                    _equippedBelt = null;
                    break;
            }

            CalculateDamageReduction();
        }

        public override void EquipGraphic(string boneName, string equipmentName)
        {
        }

        /// <summary>
        /// Registers a held item that does not live in the inventory, so Update will not drop it
        /// while it is equipped. A grab laser is also remembered in _grabLaser, and the HUD
        /// recalculates its slots.
        /// </summary>
        public void AddDerivedHeldItem(HeldItem heldItem)
        {
            if (heldItem is GrabLaser)
            {
                _grabLaser = heldItem as GrabLaser;
            }

            heldItem.CurPlayerEntity = this;
            _derivedWeapons.Add(heldItem);

            NewHUD.CalculateSlots();
        }

        public void RemoveDerivedHeldItem(HeldItem heldItem)
        {
            _derivedWeapons.Remove(heldItem);

            NewHUD.CalculateSlots();
        }

        /// <summary>
        /// Stops both attacks on the current item and queues the new one; Update performs the swap
        /// once the arm reaches the switch angle. Passing null queues bare hands, and sendUpdate
        /// tells the server about the change.
        /// </summary>
        public void EquipHeldItem(HeldItem heldItemToEquip, bool sendUpdate)
        {
            if (_heldItem != null)
            {
                _heldItem.PrimaryAttackStop(this);
                _heldItem.SecondaryAttackStop(this);
            }

            _nextHeldItem = heldItemToEquip;
            if (_nextHeldItem != null)
            {
                _nextHeldItem.CurPlayerEntity = this;
            }

            if (sendUpdate == true)
            {
                SpaceGame._client.SendHeldItem(this, heldItemToEquip);
            }
        }

        /// <summary>
        /// Commits the queued held item, or clears it when null is queued. Active quick-slot items
        /// keep their state; others are reset before Equipped runs. An overriding quick-slot item
        /// is re-equipped first.
        /// </summary>
        public void ActuallyEquipNextHeldItem()
        {
            if (_nextHeldItem == null)
            {
                HeldItem quickSlot = _quickSlotHeldItem;

                _heldItem = null;

                return;
            }

            _heldItem = _nextHeldItem;

            if (_quickSlotHeldItem != null)
            {
                if (_quickSlotHeldItem.QuickSlotOverrides == true)
                {
                    _quickSlotHeldItem.Equipped(this);
                }
            }

            bool resetHeldItem = true;

            List<HeldItem> quickSlotHeldItems = NewHUD.ActiveQuickSlotItems;

            foreach (HeldItem hi in quickSlotHeldItems)
            {
                if (hi == _heldItem)
                {
                    resetHeldItem = false;
                    break;
                }
            }

            _heldItem.CurPlayerEntity = this;

            // Reset only for items that are not active quick-slot items.
            if (resetHeldItem == true)
            {
                _heldItem.Reset();
            }

            _heldItem.Equipped(this);
        }

        /// <summary>
        /// Queues a quick-slot item; ActuallyEquipNextQuickSlotHeldItem commits it from Update.
        /// </summary>
        public void EquipQuickSlotHeldItem(HeldItem quickSlotHeldItem)
        {
            _nextQuickSlotHeldItem = quickSlotHeldItem;
            if (_nextQuickSlotHeldItem != null)
            {
                _nextQuickSlotHeldItem.CurPlayerEntity = this;
            }
        }

        /// <summary>
        /// Commits the queued quick-slot item. Clearing the quick slot hands the arm back to the
        /// held item by replaying its hold animation and equip call. QuickEquipped runs for any new
        /// quick-slot item.
        /// </summary>
        public void ActuallyEquipNextQuickSlotHeldItem()
        {
            _quickSlotHeldItem = _nextQuickSlotHeldItem;

            if (_quickSlotHeldItem == null)
            {
                if (_heldItem != null)
                {
                    _heldItem.CurPlayerEntity = this;
                    _heldItem.PlayHoldAnimation();
                    _heldItem.Equipped(this);
                }
            }
            else
            {
                _quickSlotHeldItem.Equipped(this);
            }

            if (_quickSlotHeldItem != null)
            {
                _quickSlotHeldItem.QuickEquipped();
            }
        }

        public override void Attack()
        {
        }

        //Regular draw when this is a client
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            // Draws the player on the client. The head rotation is written into the head bone
            // transform first, negated when unflipped. An overriding quick-slot item, or a
            // quick-slot item with nothing held, draws with its hold pose; else the held item
            // draws; else the bare skeleton draws. The wrist tool sprite is drawn last, at the
            // laser origin with the laser angle.
            if (_hidden == true)
            {
                return;
            }

            float headRotation = HeadRotation; //turn this globally into the head bone rotation
            if (isFlipped == false)
            {
                headRotation *= -1;
            }

            _animationPlayer.BoneTransformations[_animationPlayer.GetBoneTransformIndex(_headBoneName)].Rotation = headRotation;
            // Screen position of the rig origin, using the smoothed display position.
            Vector2 playerGlobalPos = new Vector2(DisplayX - screenGameFieldPosition.X + this._animationOffsetX, DisplayY - screenGameFieldPosition.Y + this._animationOffsetY);
            bool heldItemWasQuickSlotted = false;
            if (_quickSlotHeldItem != null)
            {
                if (_quickSlotHeldItem.QuickSlotOverrides == true)
                {
                    _quickSlotHeldItem.DrawHolding(spriteBatch, screenGameFieldPosition, playerGlobalPos, isFlipped, _quickSlotHeldItem.GetHoldAnimationPlayer(), this, _manCompiledTexture);
                    heldItemWasQuickSlotted = true;
                }
                else if (_heldItem == null)
                {
                    _quickSlotHeldItem.DrawHolding(spriteBatch, screenGameFieldPosition, playerGlobalPos, isFlipped, _quickSlotHeldItem.GetHoldAnimationPlayer(), this, _manCompiledTexture);
                    heldItemWasQuickSlotted = true;
                }
            }

            if (heldItemWasQuickSlotted == false)
            {
                if (_heldItem != null)
                {
                    _heldItem.DrawHolding(spriteBatch, screenGameFieldPosition, playerGlobalPos, isFlipped, _heldItem.GetHoldAnimationPlayer(), this, _manCompiledTexture);
                }
                else
                {
                    DrawPlayer(ref spriteBatch, ref screenGameFieldPosition, true, true);
                }
            }

            spriteBatch.Begin();

            // An active AI always shows the blue wrist tool.
            if (_aiEntity.IsActive == true)
            {
                this._lastLaserBounds = this._blueLaserBounds;
            }
            spriteBatch.Draw(_itemTexture, _curLaserGlobalPos - screenGameFieldPosition, this._lastLaserBounds, Color.White, _curLaserRot, new Vector2(this._lastLaserBounds.Width / 2, this._lastLaserBounds.Height / 2), 1f, SpriteEffects.None, 0f);

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the skeleton in its own SpriteBatch whose matrix mirrors X when unflipped and
        /// moves the rig to its screen position, so bone positions are drawn in rig space. Layers
        /// go back to front: back arm and hand, back leg, back foot, torso, back item, belt, front
        /// leg and foot, head, front arm and hand. Either arm can be left out for held items that
        /// draw it themselves.
        /// </summary>
        public void DrawPlayer(ref SpriteBatch spriteBatch, ref Vector2 screenGameFieldPosition, bool drawBackArm, bool drawFrontArm)
        {
            // With no current animation nothing is drawn.
            if (String.IsNullOrEmpty(_animationPlayer.CurrentAnimation))
            {
                return;
            }

            Vector2 playerGlobalPos = new Vector2(DisplayX - screenGameFieldPosition.X + this._animationOffsetX, DisplayY - screenGameFieldPosition.Y + this._animationOffsetY);
            Animation currentAnimation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];

            Vector2 scale = Vector2.One;
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateScale(scale.X * (!isFlipped ? -1 : 1), scale.Y, 1.0f) * Matrix.CreateTranslation(playerGlobalPos.X, playerGlobalPos.Y, 0f));

            if (drawBackArm == true)
            {
                DrawBackArm(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
                DrawBackHand(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
            }

            DrawBackLegAndPelvis(ref spriteBatch, ref currentAnimation);
            DrawBackFoot(ref spriteBatch, ref currentAnimation);

            DrawTorso(ref spriteBatch, ref currentAnimation);

            DrawBack(ref spriteBatch, ref currentAnimation);
            DrawBelt(ref spriteBatch, ref currentAnimation);

            DrawFrontLeg(ref spriteBatch, ref currentAnimation);
            DrawFrontFoot(ref spriteBatch, ref currentAnimation);

            if (_missingHead == false)
            {
                DrawHead(ref spriteBatch, ref currentAnimation);
            }

            if (drawFrontArm == true)
            {
                DrawFrontArm(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
                DrawFrontHand(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Same layering as DrawPlayer but with no Begin or End, so the caller must already have
        /// begun a batch with the rig transform.
        /// </summary>
        public void DrawPlayerAt(ref SpriteBatch spriteBatch, ref Vector2 screenGameFieldPosition, bool drawBackArm, bool drawFrontArm)
        {
            if (String.IsNullOrEmpty(_animationPlayer.CurrentAnimation))
            {
                return;
            }

            Animation currentAnimation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];

            if (drawBackArm == true)
            {
                DrawBackArm(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
                DrawBackHand(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
            }

            DrawBackLegAndPelvis(ref spriteBatch, ref currentAnimation);
            DrawBackFoot(ref spriteBatch, ref currentAnimation);

            DrawTorso(ref spriteBatch, ref currentAnimation);

            DrawBack(ref spriteBatch, ref currentAnimation);
            DrawBelt(ref spriteBatch, ref currentAnimation);

            DrawFrontLeg(ref spriteBatch, ref currentAnimation);
            DrawFrontFoot(ref spriteBatch, ref currentAnimation);

            if (_missingHead == false)
            {
                DrawHead(ref spriteBatch, ref currentAnimation);
            }

            if (drawFrontArm == true)
            {
                DrawFrontArm(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
                DrawFrontHand(ref spriteBatch, ref _animationPlayer, ref currentAnimation);
            }
        }

        /// <summary>
        /// Draws the back arm in the held item's hold pose; DrawEquippedFrontArm below does the
        /// same for the front arm.
        /// </summary>
        public void DrawEquippedBackArm(ref SpriteBatch spriteBatch, HeldItem heldItem)
        {
            AnimationPlayer holdAnimationPlayer = heldItem.GetHoldAnimationPlayer();
            Animation currentAnimation = holdAnimationPlayer.animations[holdAnimationPlayer.CurrentAnimation];
            DrawBackArm(ref spriteBatch, ref holdAnimationPlayer, ref currentAnimation);
            DrawBackHand(ref spriteBatch, ref holdAnimationPlayer, ref currentAnimation);
        }

        public void DrawEquippedFrontArm(ref SpriteBatch spriteBatch, HeldItem heldItem)
        {
            AnimationPlayer holdAnimationPlayer = heldItem.GetHoldAnimationPlayer();
            Animation currentAnimation = holdAnimationPlayer.animations[holdAnimationPlayer.CurrentAnimation];
            DrawFrontArm(ref spriteBatch, ref holdAnimationPlayer, ref currentAnimation);
            DrawFrontHand(ref spriteBatch, ref holdAnimationPlayer, ref currentAnimation);
        }

        /// <summary>
        /// Draws one skin bone. Position, rotation and scale come from the given player's
        /// transforms, which may be an item's hold animation. Hidden state and texture index come
        /// from the player's own current keyframe, and the source region from the skin texture name
        /// for the bone. Bone flip flags are applied by negating the scale rather than through
        /// SpriteEffects.
        /// </summary>
        public void DrawDefaultBone(ref SpriteBatch spriteBatch, ref AnimationPlayer animationPlayer, ref Animation animation, ref string boneName)
        {
            int boneTransformIndex = animationPlayer.GetBoneTransformIndex(boneName);
            Bone bone = animation.Keyframes[animationPlayer.currentKeyframeIndex].Bones[boneTransformIndex];
            SpriteEffects spriteEffects = SpriteEffects.None;

            //Flip texture using 
            Vector2 scale = animationPlayer.BoneTransformations[boneTransformIndex].Scale;
            if (bone.TextureFlipHorizontal)
                scale.X *= -1;
            if (bone.TextureFlipVertical)
                scale.Y *= -1;

            // The bone name must resolve in both the given player and the player's own rig, since
            // both are indexed with it.
            Animation weaponAnim = _animationPlayer.animations[_animationPlayer.CurrentAnimation];

            int weaponBone = _animationPlayer.GetBoneTransformIndex(boneName);
            Bone curBone = weaponAnim.Keyframes[_animationPlayer.currentKeyframeIndex].Bones[weaponBone];

            if (curBone.Hidden == true)
            {
                return;
            }

            int textureID = curBone.TextureIndex;
            TextureBounds textureSection = _playerTextureDictionary.TextureCollection[GetCurSkinTextureName(boneName)];

            // The texture sheet comes from the shared idle animation, and the source rectangle and
            // origin from the skin dictionary.
            spriteBatch.Draw(_defaultAnimation.Textures[textureID].Texture, animationPlayer.BoneTransformations[boneTransformIndex].Position, textureSection.Location, Color.White, animationPlayer.BoneTransformations[boneTransformIndex].Rotation, textureSection.Origin, scale, spriteEffects, 0);
        }

        #region Skin / Color Managing
        /// <summary>
        /// Switches every skin part to the textures for the color, so FAIR gives male_foot_fair and
        /// so on, then recompiles the head name. The pelvis name does not depend on color. A value
        /// outside the listed cases leaves the part names as they were.
        /// </summary>
        public void SetSkinColor(SkinColor skinColor)
        {
            _curSkinColor = skinColor;
            _curPelvisTextureName = "male_pelvis";

            switch (skinColor)
            {
                case SkinColor.BROWN:
                    {
                        this._curHeadTextureName_colorComponent = "brown";

                        _curFootTextureName = "male_foot_brown";
                        _curForearmTextureName = "male_forearm_brown";
                        _curHandTextureName = "male_hand_brown";
                        _curLowerlegTextureName = "male_lowerleg_brown";
                        _curThighTextureName = "male_thigh_brown";
                        _curTorsoTextureName = "male_torso_brown";
                        _curUpperarmTextureName = "male_upperarm_brown";
                    }
                    break;
                case SkinColor.DARK:
                    {
                        this._curHeadTextureName_colorComponent = "dark";

                        _curFootTextureName = "male_foot_dark";
                        _curForearmTextureName = "male_forearm_dark";
                        _curHandTextureName = "male_hand_dark";
                        _curLowerlegTextureName = "male_lowerleg_dark";
                        _curThighTextureName = "male_thigh_dark";
                        _curTorsoTextureName = "male_torso_dark";
                        _curUpperarmTextureName = "male_upperarm_dark";
                    }
                    break;
                case SkinColor.FAIR:
                    {
                        this._curHeadTextureName_colorComponent = "fair";

                        _curFootTextureName = "male_foot_fair";
                        _curForearmTextureName = "male_forearm_fair";
                        _curHandTextureName = "male_hand_fair";
                        _curLowerlegTextureName = "male_lowerleg_fair";
                        _curThighTextureName = "male_thigh_fair";
                        _curTorsoTextureName = "male_torso_fair";
                        _curUpperarmTextureName = "male_upperarm_fair";
                    }
                    break;
                case SkinColor.OCHRE:
                    {
                        this._curHeadTextureName_colorComponent = "ochre";

                        _curFootTextureName = "male_foot_ochre";
                        _curForearmTextureName = "male_forearm_ochre";
                        _curHandTextureName = "male_hand_ochre";
                        _curLowerlegTextureName = "male_lowerleg_ochre";
                        _curThighTextureName = "male_thigh_ochre";
                        _curTorsoTextureName = "male_torso_ochre";
                        _curUpperarmTextureName = "male_upperarm_ochre";
                    }
                    break;
                case SkinColor.PALE:
                    {
                        this._curHeadTextureName_colorComponent = "pale";

                        _curFootTextureName = "male_foot_pale";
                        _curForearmTextureName = "male_forearm_pale";
                        _curHandTextureName = "male_hand_pale";
                        _curLowerlegTextureName = "male_lowerleg_pale";
                        _curThighTextureName = "male_thigh_pale";
                        _curTorsoTextureName = "male_torso_pale";
                        _curUpperarmTextureName = "male_upperarm_pale";
                    }
                    break;
                case SkinColor.PINK:
                    {
                        this._curHeadTextureName_colorComponent = "pink";

                        _curFootTextureName = "male_foot_pink";
                        _curForearmTextureName = "male_forearm_pink";
                        _curHandTextureName = "male_hand_pink";
                        _curLowerlegTextureName = "male_lowerleg_pink";
                        _curThighTextureName = "male_thigh_pink";
                        _curTorsoTextureName = "male_torso_pink";
                        _curUpperarmTextureName = "male_upperarm_pink";
                    }
                    break;
                case SkinColor.TAN:
                    {
                        this._curHeadTextureName_colorComponent = "tan";

                        _curFootTextureName = "male_foot_tan";
                        _curForearmTextureName = "male_forearm_tan";
                        _curHandTextureName = "male_hand_tan";
                        _curLowerlegTextureName = "male_lowerleg_tan";
                        _curThighTextureName = "male_thigh_tan";
                        _curTorsoTextureName = "male_torso_tan";
                        _curUpperarmTextureName = "male_upperarm_tan";
                    }
                    break;
                case SkinColor.YELLOW:
                    {
                        this._curHeadTextureName_colorComponent = "yellow";

                        _curFootTextureName = "male_foot_yellow";
                        _curForearmTextureName = "male_forearm_yellow";
                        _curHandTextureName = "male_hand_yellow";
                        _curLowerlegTextureName = "male_lowerleg_yellow";
                        _curThighTextureName = "male_thigh_yellow";
                        _curTorsoTextureName = "male_torso_yellow";
                        _curUpperarmTextureName = "male_upperarm_yellow";
                    }
                    break;




            }


            this.CompileHeadTextureName();
        }

        /// <summary>
        /// Sets the hair color component and recompiles both the hair and the facial hair names,
        /// because facial hair reuses the hair color.
        /// </summary>
        public void SetHairColor(HairColor hairColor)
        {
            _curHairColor = hairColor;

            switch (hairColor)
            {
                case HairColor.AUBURN:
                    this._curHairTextureName_colorComponent = "auburn";
                    break;
                case HairColor.BLACK:
                    this._curHairTextureName_colorComponent = "black";
                    break;
                case HairColor.BLONDE:
                    this._curHairTextureName_colorComponent = "blonde";
                    break;
                case HairColor.BROWN:
                    this._curHairTextureName_colorComponent = "brown";
                    break;
                case HairColor.DARKBROWN:
                    this._curHairTextureName_colorComponent = "darkbrown";
                    break;
                case HairColor.GREY:
                    this._curHairTextureName_colorComponent = "grey";
                    break;
                case HairColor.RED:
                    this._curHairTextureName_colorComponent = "red";
                    break;
                case HairColor.WHITE:
                    this._curHairTextureName_colorComponent = "white";
                    break;
            }

            this.CompileHairTextureName();
            this.CompileFacialHairTextureName();
        }

        /// <summary>
        /// Each variation setter stores its component and recompiles only that one name.
        /// </summary>
        public void SetFaceVariation(string variationString)
        {
            this._curHeadTextureName_variationComponent = variationString;
            this.CompileHeadTextureName();
        }

        public void SetHairVariation(string variationString)
        {
            this._curHairTextureName_variationComponent = variationString;
            this.CompileHairTextureName();
        }

        public void SetFacialHairVariation(string variationString)
        {
            this._curFacialHairTextureName_variationComponent = variationString;
            this.CompileFacialHairTextureName();
        }

        /// <summary>
        /// Head texture name is base_color_variation: male_head_fair_var_0 with the defaults.
        /// </summary>
        public void CompileHeadTextureName()
        {
            _curHeadTextureName = _curHeadTextureName_base + "_" +
                _curHeadTextureName_colorComponent + "_" +
                _curHeadTextureName_variationComponent;
        }

        /// <summary>
        /// Hair texture name is base_variation_color, e.g. hair_male_short_brown. A null variation
        /// makes the name null and hides the hair.
        /// </summary>
        public void CompileHairTextureName()
        {
            if (_curHairTextureName_variationComponent == null)
            {
                _curHairTextureName = null;
                return;
            }
            _curHairTextureName = _curHairTextureName_base + "_" +
                _curHairTextureName_variationComponent + "_" +
                _curHairTextureName_colorComponent;
        }

        /// <summary>
        /// Facial hair takes the hair color, e.g. facialhair_male_borland_brown.
        /// </summary>
        public void CompileFacialHairTextureName()
        {
            if (_curFacialHairTextureName_variationComponent == null)
            {
                _curFacialHairTextureName = null;
                return;
            }
            _curFacialHairTextureName = _curFacialHairTextureName_base + "_" +
                _curFacialHairTextureName_variationComponent + "_" +
                _curHairTextureName_colorComponent;
        }

        /// <summary>
        /// Maps a bone name to its current skin texture. Front and back share one texture per part,
        /// and unknown bones give null.
        /// </summary>
        public string GetCurSkinTextureName(string boneName)
        {
            
            switch (boneName)
            {
                case "torso": return _curTorsoTextureName;
                case "head": return _curHeadTextureName;
                case "pelvis": return _curPelvisTextureName;
                case "backUpperarm": return _curUpperarmTextureName;
                case "backForearm": return _curForearmTextureName;
                case "frontUpperarm": return _curUpperarmTextureName;
                case "frontForearm": return _curForearmTextureName;
                case "frontThigh": return _curThighTextureName;
                case "backThigh": return _curThighTextureName;
                case "frontLowerleg": return _curLowerlegTextureName;
                case "backLowerleg": return _curLowerlegTextureName;
                case "backFoot": return _curFootTextureName;
                case "frontFoot": return _curFootTextureName;
                case "backHand": return _curHandTextureName;
                case "frontHand": return _curHandTextureName;
                default: return null;
            }
        }
        #endregion

        #region New Draw Methods

        //No foot - that is in the foot section


        private void DrawBackLegAndPelvis(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            // Leg armor replaces the whole back leg and pelvis; without it, skin is drawn and
            // pants are layered on top.
            if (_equippedLeg != null)
            {
                _equippedLeg.DrawBackLegAndPelvis(ref spriteBatch, this, ref animation);
                return;
            }

            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _backThighBoneName);
            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _backLowerLegBoneName);
            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _pelvisBoneName);

            if (_equippedPants != null)
            {
                _equippedPants.DrawBackLeg(ref spriteBatch, this, ref animation);
                _equippedPants.DrawPelvis(ref spriteBatch, this, ref animation);
            }
        }

        /// <summary>
        /// Boots replace the back foot; shoes draw over the skin.
        /// </summary>
        private void DrawBackFoot(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            if (_equippedBoot != null)
            {
                _equippedBoot.DrawBackBoot(ref spriteBatch, this, ref animation);
                return;
            }

            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _backFootBoneName);

            if (_equippedShoes != null)
            {
                _equippedShoes.DrawBackFoot(ref spriteBatch, this, ref animation);
            }
        }

        private void DrawFrontLeg(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            if (_equippedLeg != null)
            {
                _equippedLeg.DrawFrontLeg(ref spriteBatch, this, ref animation);
                return;
            }


            // Pants hide the front thigh skin unless they ask for skin underneath; the lower leg
            // skin is always drawn.
            if (_equippedPants != null)
            {
                if (_equippedPants._drawSkinUnder == true)
                {
                    DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _frontThighBoneName);
                }
            }
            else
            {
                DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _frontThighBoneName);
            }

            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _frontLowerLegBoneName);

            if (_equippedPants != null)
            {
                _equippedPants.DrawFrontLeg(ref spriteBatch, this, ref animation);
            }
        }

        private void DrawFrontFoot(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            if (_equippedBoot != null)
            {
                _equippedBoot.DrawFrontBoot(ref spriteBatch, this, ref animation);
                return;
            }

            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _frontFootBoneName);

            if (_equippedShoes != null)
            {
                _equippedShoes.DrawFrontFoot(ref spriteBatch, this, ref animation);
            }
        }

        private void DrawBelt(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            if (_equippedBelt != null)
            {
                _equippedBelt.DrawBelt(ref spriteBatch, this, ref animation);
            }
        }

        /// <summary>
        /// Arm armor replaces the back arm; a shirt draws its sleeve over the skin.
        /// </summary>
        private void DrawBackArm(ref SpriteBatch spriteBatch, ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            if (_equippedArms != null)
            {
                _equippedArms.DrawBackArm(ref spriteBatch, this, ref animationPlayer, ref animation);
                return;
            }

            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backUpperArmBoneName);
            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backForearmBoneName);

            if (_equippedShirt != null)
            {
                _equippedShirt.DrawBackArm(ref spriteBatch, this, ref animationPlayer, ref animation);
            }
        }

        /// <summary>
        /// Gloves replace the hand entirely.
        /// </summary>
        private void DrawBackHand(ref SpriteBatch spriteBatch, ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            if (_equippedGlove != null)
            {
                _equippedGlove.DrawBackGlove(ref spriteBatch, this, ref animationPlayer, ref animation);
                return;
            }

            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref animation, ref _backHandBoneName);
        }

        private void DrawFrontHand(ref SpriteBatch spriteBatch, ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            if (_equippedGlove != null)
            {
                _equippedGlove.DrawFrontGlove(ref spriteBatch, this, ref animationPlayer, ref animation);
                return;
            }

            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontHandBoneName);
        }

        private void DrawTorso(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            // Torso skin always draws first; torso armor takes the place of the shirt layer on top
            // of it.
            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _torsoBoneName);

            if (_equippedTorso != null)
            {
                _equippedTorso.DrawTorso(ref spriteBatch, this, ref animation);
                return;
            }

            if (_equippedShirt != null)
            {
                _equippedShirt.DrawTorso(ref spriteBatch, this, ref animation);
            }
        }

        private void DrawBack(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            if (_equippedBack != null)
            {
                _equippedBack.DrawBack(ref spriteBatch, this, ref animation);
            }
        }

        private void DrawFrontArm(ref SpriteBatch spriteBatch, ref AnimationPlayer animationPlayer, ref Animation animation)
        {
            if (_equippedArms != null)
            {
                _equippedArms.DrawFrontArm(ref spriteBatch, this, ref animationPlayer, ref animation);
                return;
            }

            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontUpperArmBoneName);
            DrawDefaultBone(ref spriteBatch, ref animationPlayer, ref animation, ref _frontForearmBoneName);

            if (_equippedShirt != null)
            {
                _equippedShirt.DrawFrontArm(ref spriteBatch, this, ref animationPlayer, ref animation);
            }
        }
        private void DrawHead(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            // The face draws unless a helmet hides it; a hat draws after any helmet.
            if (_equippedHelmet == null || _equippedHelmet._drawSkinUnder == true)
            {
                DrawFace(ref spriteBatch, ref animation);
            }

            if (_equippedHelmet != null)
            {
                _equippedHelmet.DrawHelmet(ref spriteBatch, this, ref animation);
            }

            if (_equippedHat != null)
            {
                _equippedHat.DrawHat(ref spriteBatch, this, ref animation);
            }
        }

        /// <summary>
        /// Draws the head layers for the current animation into a batch the caller has already
        /// begun with the rig transform.
        /// </summary>
        public void DrawHead(SpriteBatch spriteBatch)
        {
            Animation animation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];
            DrawHead(ref spriteBatch, ref animation);
        }

        private void DrawFace(ref SpriteBatch spriteBatch, ref Animation animation)
        {
            // Head skin, then facial hair, then hair, all on the head bone.
            DrawDefaultBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _headBoneName);

            DrawBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _headBoneName, ref _curFacialHairTextureName);
            DrawBone(ref spriteBatch, ref _animationPlayer, ref animation, ref _headBoneName, ref _curHairTextureName);
        }

        /// <summary>
        /// Generic whole-skeleton draw. The keyframe's flip flags are ORed into the requested
        /// flips, and the batch matrix applies scale, rotation, position and camera in that order.
        /// </summary>
        private void DrawPlayer(SpriteBatch spriteBatch, Vector2 position, bool flipHorizontal, bool flipVertical, float rotation, Color tintColor, Vector2 scale, Matrix cameraTransform)
        {
            if (String.IsNullOrEmpty(_animationPlayer.CurrentAnimation))
            {
                return;
            }

            Animation animation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];

            flipHorizontal |= animation.Keyframes[_animationPlayer.currentKeyframeIndex].FlipHorizontally;
            flipVertical |= animation.Keyframes[_animationPlayer.currentKeyframeIndex].FlipVertically;

            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateScale(scale.X * (flipHorizontal ? -1 : 1), scale.Y * (flipVertical ? -1 : 1), 1.0f) * Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(position.X, position.Y, 0f) * cameraTransform);
            Draw(ref spriteBatch, tintColor, new Vector2(0f, 0f));
            spriteBatch.End();
        }

        /// <summary>
        /// Draws every visible bone with the animation's own textures rather than the skin
        /// textures. The bone count comes from the first keyframe, so bone order must match across
        /// keyframes and the transform list.
        /// </summary>
        public void Draw(ref SpriteBatch spriteBatch, Color tintColor, Vector2 position)
        {
            Animation animation = _animationPlayer.animations[_animationPlayer.CurrentAnimation];

            for (int i = 0; i < animation.Keyframes[0].Bones.Count; i++)
            {
                Bone bone = animation.Keyframes[_animationPlayer.currentKeyframeIndex].Bones[i];

                if (bone.Hidden == false)
                {
                    SpriteEffects spriteEffects = SpriteEffects.None;

                    Vector2 scale = _animationPlayer.BoneTransformations[i].Scale;
                    if (bone.TextureFlipHorizontal)
                        scale.X *= -1;
                    if (bone.TextureFlipVertical)
                        scale.Y *= -1;

                    spriteBatch.Draw(animation.Textures[bone.TextureIndex].Texture, position + _animationPlayer.BoneTransformations[i].Position, animation.Textures[bone.TextureIndex].TextureBounds.Location, tintColor, _animationPlayer.BoneTransformations[i].Rotation,
                        animation.Textures[bone.TextureIndex].TextureBounds.Origin, scale, spriteEffects, 0);
                }
            }
        }

        /// <summary>
        /// Draws a named texture on a bone's transform, looking the texture up in the shared idle
        /// animation's id table. A hidden bone or a null name draws nothing.
        /// </summary>
        private void DrawBone(ref SpriteBatch spriteBatch, ref AnimationPlayer animationPlayer, ref Animation animation, ref string boneName, ref string _textureName)
        {
            int boneTransformIndex = animationPlayer.GetBoneTransformIndex(boneName);
            Bone bone = animation.Keyframes[animationPlayer.currentKeyframeIndex].Bones[boneTransformIndex];

            if (bone.Hidden == true)
            {
                return;
            }

            if (_textureName == null)
            {
                return;
            }

            SpriteEffects spriteEffects = SpriteEffects.None;

            //Flip texture using 
            Vector2 scale = animationPlayer.BoneTransformations[boneTransformIndex].Scale;
            if (bone.TextureFlipHorizontal)
                scale.X *= -1;
            if (bone.TextureFlipVertical)
                scale.Y *= -1;

            int textureID = _defaultAnimation.TextureIdDict[_textureName];

            spriteBatch.Draw(_defaultAnimation.Textures[textureID].Texture, animationPlayer.BoneTransformations[boneTransformIndex].Position, _defaultAnimation.Textures[textureID].TextureBounds.Location, Color.White, animationPlayer.BoneTransformations[boneTransformIndex].Rotation, _defaultAnimation.Textures[textureID].TextureBounds.Origin, scale, spriteEffects, 0);
        }
        #endregion

        /// <summary>
        /// Resets health, death and status effects, clears both item slots and returns to idle.
        /// With a respawner prefab bound, its respawn is started and respawnFailed is set to true,
        /// which skips the teleport below. Otherwise the player teleports to the map spawn point,
        /// or, when the spawn point is (0, 0), onto the highest block of the middle column.
        /// </summary>
        public void Respawned()
        {
            EquipHeldItem(null, true);
            Health = MaxHealth;
            IsDead = false;
            Dying = false;
            _missingHead = false;
            ClearStatusEffects();
            _quickSlotHeldItem = null;
            _nextQuickSlotHeldItem = null;
            // Facing is reset to flipped for every respawn.
            isFlipped = true;

            NewHUD.ClearScreenFX();

            _animationPlayer.StartAnimation("idle");

            bool respawnFailed = false;
            if (RespawnID != -1)
            {
                StaticPrefab respawner = _map.GetStaticPrefabByID(RespawnID);
                if (respawner != null && respawner is SP_Respawner)
                {
                    SP_Respawner sp = respawner as SP_Respawner;
                    sp.StartRespawn(this);
                    respawnFailed = true;
                }
            }

            if (respawnFailed == false)
            {
                if (_map._spawnPoint.X == 0 && _map._spawnPoint.Y == 0)
                {
                    // Example: with 400 columns the middle column is 200, and the player is placed
                    // Height pixels above that column's highest block.
                    int respawnTileX = _map.GetNumCols() / 2;
                    int respawnTileY = _map.GetHighestBlock(respawnTileX);
                    Vector2 respawnLoc = new Vector2(respawnTileX * Map.TILE_WIDTH, respawnTileY * Map.TILE_HEIGHT - Height);
                    _map.Teleport(this, respawnLoc);
                }
                else
                {
                    // The spawn point marks the feet center: X shifts by half the width (18 for
                    // width 37) and Y by the full height.
                    Vector2 respawnLoc = new Vector2(_map._spawnPoint.X - (Width / 2), _map._spawnPoint.Y - (Height));
                    _map.Teleport(this, respawnLoc);
                }
            }
        }

        /// <summary>
        /// Starts the given sit animation, links seat and player both ways, and faces the player
        /// opposite to the seat's flip: a flipped seat gives an unflipped player with Direction 1.
        /// </summary>
        public void Sit(Entity entity, String animationName)
        {
            _animationPlayer.TransitionToAnimation(animationName, 0.5f);
            this.IsSitting = true;
            _entitySittingOn = entity;
            entity.EntitySittingOnMe = this;

            if (entity.isFlipped == true)
            {
                if (this.isFlipped == true)
                {
                    this.isFlipped = false;
                }

                if (this.Direction != 1)
                {
                    this.Direction = 1;
                }
            }
            else
            {
                if (this.isFlipped == false)
                {
                    this.isFlipped = true;
                }

                if (this.Direction != -1)
                {
                    this.Direction = -1;
                }
            }

            this.MovementState = MOVEMENT_STATE_SITTING;
        }

        /// <summary>
        /// Leaving a bed plays getOutBed as an override animation, which the animationComplete
        /// trigger ends. The seat link is cleared on both sides, so this must only run while Sit
        /// has linked a seat.
        /// </summary>
        public void Stand()
        {
            if (_animationPlayer.CurrentAnimation == "inBed" || _animationPlayer.CurrentAnimation == "getInBed")
            {
                _animationPlayer.TransitionToAnimation("getOutBed", 0.25f);
                this._playingOverrideAnimation = true;
                Console.WriteLine("Start Stand");
            }
            this.IsSitting = false;
            this._entitySittingOn.EntitySittingOnMe = null;
            this._entitySittingOn = null;
            this.MovementState = MOVEMENT_STATE_NORMAL;
        }

        #endregion

        #region Getter/Setter Methods
        public string MachineName
        {
            get { return _machineName; }
            set { _machineName = value; }
        }

        public string LastMapName
        {
            get { return _lastMapName; }
            set { _lastMapName = value; }
        }

        public int GlobalMouseX
        {
            get { return _globalMouseX; }
            set { _globalMouseX = value; }
        }

        public Map Map
        {
            get { return _map; }
            set { _map = value; }
        }

        public int GlobalMouseY
        {
            get { return _globalMouseY; }
            set { _globalMouseY = value; }
        }

        public bool HoldingRun
        {
            get { return _holdingRun; }
            set { _holdingRun = value; }
        }

        public bool HoldingCrouch
        {
            get { return _holdingCrouch; }
            set { _holdingCrouch = value; }
        }

        public bool HoldingDown
        {
            get { return _holdingDown; }
            set { _holdingDown = value; }
        }

        public bool LeftMouseDown
        {
            get { return _leftMouseDown; }
            set { _leftMouseDown = value; }
        }

        public bool RightMouseDown
        {
            get { return _rightMouseDown; }
            set { _rightMouseDown = value; }
        }

        public bool MiddleMouseDown
        {
            get { return _middleMouseDown; }
            set { _middleMouseDown = value; }
        }

        public bool IsSitting
        {
            get { return _isSitting; }
            set { _isSitting = value; }
        }

        public bool Turned
        {
            get { return _turned; }
            set { _turned = value; }
        }

        public NetConnection NetConnection
        {
            get { return _netConnection; }
            set { _netConnection = value; }
        }

        public float Energy
        {
            get { return _curEnergy; }
            set { _curEnergy = value; }
        }

        public float MaxEnergy
        {
            get { return _maxEnergy; }
            set { _maxEnergy = value; }
        }

        public DateTime LastEntityRequestTime
        {
            get { return _lastEntityRequestTime; }
            set { _lastEntityRequestTime = value; }
        }

        public List<Chunk> NearbyChunks
        {
            get { return _nearbyChunks; }
            set { _nearbyChunks = value; }
        }

        public bool IsMenuOpen
        {
            get { return _isMenuOpen; }
            set { _isMenuOpen = value; }
        }

        public float GrabRange
        {
            get { return _grabRange; }
            set { _grabRange = value; }
        }

        #region Held Items
        /// <summary>
        /// Setting this directly bypasses the queued swap and skips the reset and Equipped calls
        /// made by EquipHeldItem and ActuallyEquipNextHeldItem.
        /// </summary>
        public HeldItem HeldItem
        {
            get { return _heldItem; }
            set { _heldItem = value; }
        }

        public HeldItem NextHeldItem
        {
            get { return _nextHeldItem; }
            set { _nextHeldItem = value; }
        }

        public float HoldRotation
        {
            get { return _holdRotation; }
            set { _holdRotation = value; }
        }

        public float HeadRotation
        {
            get { return _headRotation; }
            set { _headRotation = value; }
        }

        public float DestHoldRotation
        {
            get { return _destHoldRotation; }
            set { _destHoldRotation = value; }
        }

        public float PointRotation
        {
            get { return _pointRotation; }
            set { _pointRotation = value; }
        }

        public float DestPointRotation
        {
            get { return _destPointRotation; }
            set { _destPointRotation = value; }
        }

        public float OverrideDestHoldRotation
        {
            get { return _overrideDestHoldRotation; }
            set { _overrideDestHoldRotation = value; }
        }

        public float DestHeadRotation
        {
            get { return _destHeadRotation; }
            set { _destHeadRotation = value; }
        }
        #endregion
        #region Timers
        public int WarTime
        {
            get { return _warTime; }
            set { _warTime = value; }
        }
        #endregion
        public List<IntPoint> ExtendedBottomPoints
        {
            get { return _extendedBottomPoints; }
            set { _extendedBottomPoints = value; }
        }

        /// <summary>
        /// Returns the live inventory, not a copy.
        /// </summary>
        public Inventory GetInventory()
        {
            return _inventory;
        }

        /// <summary>
        /// Returns the live derived-item list; AddDerivedHeldItem and RemoveDerivedHeldItem also
        /// recalculate HUD slots, direct edits do not.
        /// </summary>
        public List<HeldItem> getDerivedWeapons()
        {
            return _derivedWeapons;
        }

        public int ComboFailureTime
        {
            get { return _comboFailureTime; }
            set { _comboFailureTime = value; }
        }

        public int LastMouseX
        {
            get { return _lastMouseX; }
            set { _lastMouseX = value; }
        }

        public int LastMouseY
        {
            get { return _lastMouseY; }
            set { _lastMouseY = value; }
        }

        public bool FacingLeft
        {
            get { return _facingLeft; }
            set { _facingLeft = value; }
        }

        public bool SuckingUpItems
        {
            get { return _suckingUpItems; }
            set { _suckingUpItems = value; }
        }

        public int LocalPlayerId
        {
            get { return _localPlayerId; }
            set { _localPlayerId = value; }
        }

        public Entity EntitySittingOn
        {
            get { return _entitySittingOn; }
            set { _entitySittingOn = value; }
        }

        public List<HeldItem> ActiveQuickSlotHeldItems
        {
            get { return _activeQuickSlotHeldItems; }
            set { _activeQuickSlotHeldItems = value; }
        }

        public Microsoft.Xna.Framework.Vector2 LastPosition{
            get { return _lastPosition; }
            set { _lastPosition = value; }
        }

        public int PlayerId
        {
            get { return _playerId; }
            set { _playerId = value; }
        }

        public AIEntity AIEntity
        {
            get { return _aiEntity; }
            set { _aiEntity = value; }
        }

        public int RespawnID
        {
            get { return _respawnId; }
            set { _respawnId = value; }
        }
        #endregion

    }
}
