/*
 * Runs one level of play. It owns a Level, two skinned scientist models, the camera
 * (m_CurrentLookAtPos in world units, y up) and a gamepad cursor (m_CursorPos in screen pixels, y
 * down), and steers the player through a PlayState machine: picking and placing objects, laying
 * and dragging connectors, throwing or spending lanvavik bottles, and firing the kinetic blaster.
 * Update copies m_NextPlayState into m_CurrentPlayState at the top of each frame, so a
 * SetPlayState call takes effect on the next frame. It then advances the level, routes HUD clicks,
 * runs every per-state update and rebuilds the cursor. Draw composites the level and a distortion
 * pass through a post-process shader, then draws the HUD on top, while a TutorialPause can filter
 * cursor actions and swallow gameplay input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Object_Definitions.Objects;
using SoundType = Object_Definitions.Sounds.SoundType;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using System.Threading;
using SpriteSheetRuntime;
using NewtonLevel;
using NewtonLevelData;
using SkinnedModel;
using System.Globalization;

namespace Game
{
    // This screen implements the actual game logic.
    class GameplayScreen : GameScreen
    {
        public enum PlayState
        {
            Main,
            SelectingObject,
            PlacingObject,
            SelectingConnector,
            PlacingConnectorStart,
            PlacingConnectorEnd,
            PlacingConnectorPower,
            DraggingConnector,
            ThrowingLanvaVik,
        };

        /// <summary>
        /// Button offset relative to the lanvavik panel centre.
        /// </summary>
        private Vector2 kLanvaVikButtonHudPos = new Vector2(-19, -59);

        /// <summary>
        /// Centre of the lanvavik HUD panel in back-buffer pixels (1280x720).
        /// LoadThrowingLanvaVikContent builds the panel's click box around this point.
        /// </summary>
        Vector2 kLanvaVikHudPos = new Vector2(640, 592);
        /// <summary>
        /// Grey level used for the lanvavik panel and bottles. UpdateThrowingLanvaVik eases it
        /// toward 1 in ThrowingLanvaVik and toward 0.75 otherwise, and keeps it within that range.
        /// </summary>
        float m_LanvaVikDrawColour = 0.75f;

        /// <summary>
        /// Vertical pixel gap between stacked bottles in the panel. The stack is centred on
        /// kLanvaVikHudPos.Y.
        /// </summary>
        private const float kLanvaVikBottleSpacing = 8;
        /// <summary>
        /// Bottle sprite scale inside the panel. It is also the start scale of a bottle flying out
        /// and the end scale of one flying to its target.
        /// </summary>
        private const float kLanvaVikBottleInventoryScale = 0.2f;
        private const float kLanvaVikBottleDeselectColour = 0.75f;
        private const float kLanvaVikBottleDeselectDrawColourSpeed = 10f;
        private const float kLanvaVikBottleMinDrawColourChange = 0.2f;
        /// <summary>
        /// Wobble phase speed in radians per second. At 5 a full sine cycle takes about 1.26 s.
        /// </summary>
        private const float kLanvaVikBottleWobbleSpeed = 5f;
        private const float kLanvaVikBottleWobbleAmount = 0.35f;
        private const float kLanvaVikCursorScale = 0.15f;
        /// <summary>
        /// A flying bottle grows to kLanvaVikOnScreenScale1 at screen centre, then pulses toward
        /// kLanvaVikOnScreenScale2 while ShowingOnScreen.
        /// </summary>
        private const float kLanvaVikOnScreenScale1 = 0.6f;
        private const float kLanvaVikOnScreenScale2 = 0.75f;
        /// <summary>
        /// Added to the start rotation of a bottle leaving the HUD, and subtracted at the end of
        /// its trip to the target, so the bottle turns two full turns (4π) on each leg.
        /// </summary>
        private const float kLanvaVikSpinOnscreenRotations = (float)Math.PI * 4f;

        /// <summary>
        /// Click rectangle of the lanvavik panel in screen pixels. UpdateHudClicks tests it against
        /// m_CursorPos.
        /// </summary>
        private Rectangle m_LanvaVikHudAABB;
        private Rectangle m_LanvaVikBGSprite;
        private Rectangle m_LanvaVikBottleSpriteRect;
        /// <summary>
        /// Wobble phase in radians, kept in 0..2π. Drawn bottles rotate by sin(phase) * 0.35.
        /// </summary>
        private float m_LanvaVikBottleWobble = 0;

        /// <summary>
        /// True from a successful throw until the ThrowFinished animation event. While set, further
        /// throws and Denali powerups are refused and the Denali Win clip is not started.
        /// </summary>
        private bool m_DrDenaliThrowing = false;
        /// <summary>
        /// World point captured when the throw starts. DrDenaliThrowRelease sends the bottle there
        /// when the animation reaches its release event.
        /// </summary>
        private Vector2 m_DrDenaliThrowTarget;

        /// <summary>
        /// Slot index whose item is animating back into the object panel, or -1 when none is.
        /// </summary>
        int m_LastSelectedObject = -1;
        Vector2 kAvailableObjectsButtonHudPos = new Vector2(88, -59);
        /// <summary>
        /// Centre of the object panel in screen pixels. Slot i is drawn at X + (i - 1) * 72, so
        /// slot 1 sits on the centre.
        /// </summary>
        Vector2 kAvailableObjectsHudPos = new Vector2(476, 592);
        Vector2 kAvailableObjectSpacing = new Vector2(72, 0);

        /// <summary>
        /// Inventory item chosen for placing. UpdatePlacingObject, DrawPlacingObject and
        /// ForceCreateObject read its TypeID.
        /// </summary>
        private NewtonLevel.Level.InventoryItem m_ObjectTypeToPlace;
        public NewtonLevel.Level.InventoryItem ObjectTypeToPlace
        {
            set { m_ObjectTypeToPlace = value; }
            get { return m_ObjectTypeToPlace; }
        }

        /// <summary>
        /// Rotation in radians applied to the held object. The right trigger adds to it and the
        /// left subtracts, both scaled by kPlacingRotationSpeed.
        /// </summary>
        private float m_ObjectRotation;
        public float ObjectRotation
        {
            set { m_ObjectRotation = value; }
            get { return m_ObjectRotation; }
        }
        /// <summary>
        /// Radians per second at a fully pulled trigger. A full pull for one second turns the held
        /// object about 86 degrees.
        /// </summary>
        public const float kPlacingRotationSpeed = 1.5f;

        /// <summary>
        /// Pixels per 10 world units in object sprites. Objects are drawn at 10 * m_DrawScale / 64,
        /// so at draw scale 3.2 a 64-pixel sprite becomes 32 pixels, which is 10 world units on
        /// screen.
        /// </summary>
        private const float kObjectUnitSize = 64;

        /// <summary>
        /// In world units. Pressing A with the connector end this close to its start, or closer,
        /// drops out to SelectingObject and creates nothing.
        /// </summary>
        public const float kMinConnectorLength = 2.5f;

        /// <summary>
        /// Grey level of the object panel, eased between 0.75 and 1 the same way as the lanvavik
        /// panel.
        /// </summary>
        private float m_ObjectSelectDrawColour = 0.75f;
        /// <summary>
        /// Blocks the next X cycle until the item just selected has finished flying to the cursor.
        /// </summary>
        private bool m_CanSelectNextObject = true;
        /// <summary>
        /// Runs from 1 (item resting in the HUD) to 0 (item held at the cursor). It falls while
        /// SelectingObject and rises back outside it, at kObjectGetOutSpeed per second.
        /// </summary>
        private float m_SelectingObjectGetOutTimer = 1f;

        private const float kObjectSelectScrollSpeed = 6f;
        private const float kObjectBoxborder = 64;
        private const float kObjectSelectSpacing = 72;
        private const float kObjectSelectObjectSize = 64;
        private const float kObjectSelectDrawOffset = -192;
        /// <summary>
        /// Smallest scroll step used while m_CurrentlyViewedObject/Connector eases toward the
        /// selected index, so the easing does not crawl at the end.
        /// </summary>
        private const float kObjectSelectMinScrollSpeed = 0.2f;
        private const float kObjectSelectDeselectColour = 0.75f;
        private const float kObjectSelectDeselectDrawColourSpeed = 10f;
        /// <summary>
        /// Smallest colour step per update before the speed factor, so the panel reaches its target
        /// shade instead of approaching it forever.
        /// </summary>
        private const float kObjectSelectMinDrawColourChange = 0.05f;

        /// <summary>
        /// Timer rate for the get-out and put-back animations. At 4.5 a full 1-to-0 run lasts about
        /// 0.22 s.
        /// </summary>
        private const float kObjectGetOutSpeed = 4.5f;
        private const float kUnselectedObjectScale = 0.8f;

        /// <summary>
        /// Click boxes of the three object slots, each one third of the panel width, built in
        /// LoadSelectingObjectContent and tested by UpdateHudClicks.
        /// </summary>
        private Rectangle[] m_ObjectHudAABB = new Rectangle[3];

        /// <summary>
        /// Connector slot animating back to its HUD place, or -1 when none is.
        /// </summary>
        int m_LastSelectedConnector = -1;

        /// <summary>
        /// Connector type ID (a value from AvailableConnectors, not a slot index). It indexes
        /// m_Level.ConnectorTypes and is passed to CreateConnector.
        /// </summary>
        int m_ConnectorTypeToPlace;
        /// <summary>
        /// World position of the connector start. UpdatePlacingConnectorEnd recomputes it every
        /// frame from the attached body, so the start follows a moving object.
        /// </summary>
        Vector2 m_ConnectorStartPos;
        /// <summary>
        /// The connector start in the attached body's local frame, captured once when the start is
        /// placed.
        /// </summary>
        Vector2 m_LocalConnectorStart;
        /// <summary>
        /// The start is pinned to either this object or m_ConnectorStartAttachedBlock. The object
        /// is checked first, and the block is used only when the object is null.
        /// </summary>
        GameLevelObject m_ConnectorStartAttachedObject = null; 
        GameLevelBlock m_ConnectorStartAttachedBlock = null; 

        Vector2 kConnectorNameOffset = new Vector2(0, 24);
        Color kConnectorNameColour = new Color(0.25f, 0, 0, 1);
        /// <summary>
        /// Despite the name, this colour is drawn as the one-pixel shadow behind connector names,
        /// and kConnectorNameColour as the text on top.
        /// </summary>
        Color kConnectorNameColourHighlight = new Color(0.75f, 0, 0, 1);

        /// <summary>
        /// Slot indices of the current selection. SetPlayState resets them to the first usable slot
        /// when the matching selecting state is entered.
        /// </summary>
        private int m_CurrentlySelectedObject = 0;
        private int m_CurrentlySelectedConnector = 0;

        /// <summary>
        /// Float positions that chase the selected indices each frame with eased scrolling.
        /// </summary>
        private float m_CurrentlyViewedObject = 0;
        private float m_CurrentlyViewedConnector = 0;
        private const float kConnectorSelectScrollSpeed = 2f;
        private Rectangle m_SelectObjectBGSprite;
        private Rectangle m_CursorSpriteRect;
        private Rectangle m_CursorInnerSpriteRect;
        private Color m_CursorInnerColour;

        private const float kConnectorBoxborder = 64;
        private const float kConnectorSelectSpacing = 94;
        private const float kConnectorSelectConnectorSize = 64;
        private const float kConnectorSelectDrawOffset = -192;

        private const float kConnectorSelectDeselectColour = 0.75f;
        private const float kConnectorSelectDeselectDrawColourSpeed = 10f;
        private const float kConnectorSelectMinDrawColourChange = 0.05f;
        private const float kConnectorGetOutSpeed = 4.5f;

        private const float kConnectorNameScale = 0.75f;

        /// <summary>
        /// Offset of the B button icon from the connector panel centre.
        /// </summary>
        Vector2 kAvailableConnectorButtonHudPos = new Vector2(-92, -59);
        /// <summary>
        /// Centre of the connector panel. Slot i is drawn at X + (i - 0.5) * 94, so two slots sit
        /// 47 pixels either side.
        /// </summary>
        Vector2 kAvailableConnectorsHudPos = new Vector2(774, 592);
        Vector2 kAvailableConnectorSpacing = new Vector2(72, 0);
        
        private const float kConnectorActivationDelay = 2f;

        /// <summary>
        /// Same role for connectors as m_CanSelectNextObject: B cannot cycle again until the
        /// get-out animation finishes.
        /// </summary>
        private bool m_CanSelectNextConnector = true;
        private float m_SelectingConnectorGetOutTimer = 1f;
        /// <summary>
        /// Runs from 1 to 0 while the previously selected item flies from the cursor back into its
        /// HUD slot.
        /// </summary>
        private float m_SelectingObjectPutBackTimer = 0f;
        private float m_SelectingConnectorPutBackTimer = 0f;
        private Rectangle m_SelectConnectorBGSprite;
        private float m_ConnectorSelectDrawColour = 0.75f;

        /// <summary>
        /// Click boxes for the two connector slots, each half the panel width. The load loop and
        /// UpdateHudClicks index this array up to kMaxConnectorsAvailable, which must not exceed
        /// two.
        /// </summary>
        private Rectangle[] m_ConnectorHudAABB = new Rectangle[2];

        private const float kConnectorEndDragForce = 100000f;
        private const float kDraggingConnectorMaxDragExtension = 5f;
        /// <summary>
        /// Linear drag coefficient put on every body of a dragged connector path when its start
        /// object is not tied to anything static, so the dragged object is damped.
        /// </summary>
        private const float kDraggingConnectorDragCoefficient = 500f;
        /// <summary>
        /// Connector created by the last A in PlacingConnectorEnd. SetPlayState cleans it up and
        /// nulls it as soon as any state other than DraggingConnector is requested.
        /// </summary>
        private GameLevelConnector m_DraggingConnector = null;
        /// <summary>
        /// Last body of the dragged path, made static and moved to the clamped cursor each frame as
        /// a drag handle. CleanupDraggingConnectorBody makes it dynamic again.
        /// </summary>
        private Body m_DraggingConnectorCursorBody = null;
        /// <summary>
        /// Radius around m_DraggingConnectorCentrePoint that the drag handle may not leave. Both
        /// values come from Level.GetMinimumDistanceToStaticConnectedObject when dragging starts.
        /// </summary>
        private float m_DraggingConnectorMaxDragDistance;
        private Vector2 m_DraggingConnectorCentrePoint;

        /// <summary>
        /// Sound instances by channel ID. PlaySound stops and replaces the instance on a nonzero
        /// channel, so one channel holds at most one sound.
        /// </summary>
        Dictionary<int, SoundEffectInstance> m_SFXChannels = new Dictionary<int, SoundEffectInstance>();

        /// <summary>
        /// Private content manager created on first LoadContent and disposed in UnloadContent, so
        /// the level's assets are freed with this screen.
        /// </summary>
        ContentManager content;

        /// <summary>
        /// Back-buffer size read in LoadContent. It converts between screen pixels and world units
        /// around the screen centre.
        /// </summary>
        private Vector2 m_ScreenSize;
        /// <summary>
        /// If the connector's start body moves faster than this when a drag ends, the level counts
        /// one attack.
        /// </summary>
        private const float kSpeedForAttack = 50f;
        /// <summary>
        /// After a drag ends with a free end, the connector snaps when its end-to-end distance
        /// exceeds rest length times this factor. Example: rest length 20 gives a limit of 29.5 for
        /// a rope, or 21.5 with the elastic factor.
        /// </summary>
        private const float kUnattachedRopeSnapLength = 1.475f;
        private const float kUnattachedElasticSnapLength = 1.075f;

        Vector2 kScoreHudPos = new Vector2(1208, 84);
        Vector2 kNumAttacksHudPos = new Vector2(640, 122);
        Vector2 kScoreTitleHudPos = new Vector2(1080, 84);
        Vector2 kStinkometerHudPos = new Vector2(640, 84);
        Vector2 kPopupPowerupTextPos = new Vector2(640, 164);
        Vector2 kBonusTextPos = new Vector2(640, 200);
        /// <summary>
        /// Stick axes whose magnitude is below 0.1 are zeroed in UpdateScrolling.
        /// </summary>
        private const float kThumbstickDeadZone = 0.1f;
        private string m_LevelName;
        private Level m_Level;
        private int m_Location;
        private int m_LevelIndex;

        /// <summary>
        /// Text shown beside the cursor. UpdateCursor sets it to null every frame before the state
        /// cursor methods run, so null means no tooltip.
        /// </summary>
        string m_CursorTooltip;
        string kCursorTooltipConnectToObject = "CONNECT TO OBJECT";
        string kCursorTooltipConnectToBlock = "CONNECT TO BLOCK";
        string kCursorTooltipPlaceConnectorEnd = "PLACE CONNECTOR END";
        string kCursorTooltipHangFromConnector = "HANG FROM CONNECTOR";
        string kCursorTooltipAttachToExplosiveObject = "ATTACH";
        string kCursorTooltipPowerUp = "POWER UP OBJECT";
        string kCursorTooltipPowerUpScientist = "POWER UP KINETIC BLASTER";
        string kCursorTooltipPowerUpDenali = "INCREASE FRESHNESS ZONE";
        string kCursorTooltipThrow = "THROW LANVAVIK";
        string kCursorTooltipPushObject = "PUSH OBJECT";
        string kCursorTooltipExplodeBomb = "EXPLODE BOMB";
        string kCursorTooltipActivateSpring = "ACTIVATE SPRING";
        string kCursorTooltipSnapConnector = "SNAP CONNECTOR";
        string kCursorTooltipPlaceObject = "PLACE OBJECT";
        string kCursorTooltipReleaseConnector = "RELEASE CONNECTOR";
        /// <summary>
        /// The A button icon in the tooltip is scaled to this width in pixels.
        /// </summary>
        Vector2 kTooltipButtonSize = new Vector2(16, 16);
        /// <summary>
        /// Pixel offset of the tooltip box from the cursor centre.
        /// </summary>
        Vector2 kCursorTooltipOffset = new Vector2(24, 24);
        Vector2 kTooltipButtonOffset = new Vector2(0, 1);

        Color kTooltipColour = new Color(212, 190, 167);

        /// <summary>
        /// Camera centre in world units (y up). UpdateScrolling clamps it to the level's view
        /// bounds, and GetLookatPos adds screen shake on top for drawing.
        /// </summary>
        private Vector2 m_CurrentLookAtPos;
        /// <summary>
        /// Cursor in screen pixels. UpdateScrolling keeps it at least kCursorBorder from each edge.
        /// </summary>
        private Vector2 m_CursorPos = new Vector2();
        /// <summary>
        /// Camera pan speed from the right stick, in world units per second.
        /// </summary>
        private const float kScrollSpeed = (300f);
        /// <summary>
        /// Cursor speed from the left stick, in pixels per second.
        /// </summary>
        private const float kCursorSpeed = 800f;
        /// <summary>
        /// Multiplier on level time. It becomes kPushScrollSpeed once the level has ended, so the
        /// end plays at quarter speed.
        /// </summary>
        private float m_UpdateSpeed = 1f;
        /// <summary>
        /// Also the factor for edge scrolling: each pixel the cursor is pushed past the border
        /// moves the camera a quarter world unit.
        /// </summary>
        private const float kPushScrollSpeed = 0.25f;

        /// <summary>
        /// Screen margin in pixels. The cursor stops here, and any further push scrolls the camera
        /// instead.
        /// </summary>
        private const float kCursorBorder = 96f;
        /// <summary>
        /// Spin angle of the outer cursor ring. It advances in real time even when level time is
        /// slowed or paused.
        /// </summary>
        private float m_CursorRotation = 0f;
        private const float kCursorSpinSpeed = 1f;

        SkinnedModel.SkinnedModel m_ScientistModel;
        SkinnedModel.SkinnedModel m_DrDenaliModel;

        SpriteSheet m_Sprites;
        Texture2D m_BlankTexture;

        PlayState m_CurrentPlayState;
        PlayState m_NextPlayState;
        Texture2D m_FreshnessCircle;
        RenderTarget2D m_MainRenderTarget;
        RenderTarget2D m_DistortionRenderTarget;

        /// <summary>
        /// Set once the game-over or level-complete screen has been pushed. It keeps the main
        /// update branch running after that screen takes focus from this one.
        /// </summary>
        private bool m_GoneToEndGameScreen = false;
        /// <summary>
        /// The level intro screen is pushed on the first active update only.
        /// </summary>
        private bool m_ShownIntroScreen = false;

        /// <summary>
        /// Pixels per world unit. UpdateZoom eases it toward m_TargetDrawScale, which HandleInput
        /// toggles between kDrawScale1 and kDrawScale2.
        /// </summary>
        private float m_DrawScale = 3.2f;
        private float m_TargetDrawScale = 3.2f;
        private const float kDrawScale1 = 3.2f;
        private const float kDrawScale2 = 6.4f;
        /// <summary>
        /// Scale at which the lanvavik machine and charge sprites are authored. They are drawn at
        /// m_DrawScale / 6.4, so half size at the 3.2 zoom.
        /// </summary>
        private const float kBaseDrawScale = 6.4f;
        private const float kDrawScaleZoomSpeed = 10f;
        private const float kMinDrawScaleZoom = 2;
        /// <summary>
        /// Background scale at the near and far zoom. Draw interpolates between them by
        /// (m_DrawScale - 3.2) / 3.2.
        /// </summary>
        private const float kBGDrawScale1 = 0.667f;
        private const float kBGDrawScale2 = 1f;

        Effect m_DistortionShader;

        CustomSpriteBatch m_DistortionSpriteBatch;

        Effect m_ModelEffect;
        EffectParameter m_ModelView;
        EffectParameter m_ModelProjection;
        EffectParameter m_ModelBones;
        EffectParameter m_ModelGlow;
        
        private const float kInDangerFlashSpeed = 1f;
        private float m_InDangerFlashTimer = 0f;
        private const float kMaxXOffsetForDangerFlash = 35f;
        private const float kMinXOffsetForDangerFlash = -22f;
        /// <summary>
        /// Seconds of level time with no off-screen enemies needed before the warning sound may
        /// play again.
        /// </summary>
        private const float kMinTimeBetweenHeySound = 1f;
        /// <summary>
        /// Only enemies within this many world units of the world origin can raise a danger
        /// pointer.
        /// </summary>
        private const float kPlayerDangerDistance = 150f;
        /// <summary>
        /// Fixed back-buffer size used for HUD layout and danger pointer placement. It is separate
        /// from m_ScreenSize, which is read from the device.
        /// </summary>
        private const int kBackBufferWidth = 1280;
        private const int kBackBufferHeight = 720;
        /// <summary>
        /// One off-screen enemy marker: its screen position on an inset rectangle and the angle in
        /// radians pointing toward the enemy.
        /// </summary>
        private struct DangerPointer
        {
            public Vector2 ScreenPos;
            public float Rotation;
            public DangerPointer(ref Vector2 Pos, float Rot)
            {
                ScreenPos = Pos;
                Rotation = Rot;
            }
        }
        /// <summary>
        /// Rebuilt from scratch each active update and drawn by Draw.
        /// </summary>
        List<DangerPointer> m_DangerPointers = new List<DangerPointer>();

        Rectangle m_StinkometerFG;
        Rectangle m_StinkometerBG;
        Rectangle m_StinkometerBar;
        /// <summary>
        /// Displayed fill fraction of the progress bar. It chases Level.GetProgress() in Update and
        /// never rises above it.
        /// </summary>
        float m_StinkometerFillAmount = 0;

        private const float kBackgroundOffsetScaleX = 1f;
        private const float kBackgroundOffsetScaleY = 1f;

        private const float kStinkometerFillSpeed = 10f;
        private const float kStinkometerMinFillSpeed = 0.1f;
        /// <summary>
        /// Bonus text scale is 1 + sin(pulse * π) * 0.5, peaking at 1.5 halfway through a pulse.
        /// </summary>
        private const float kBonusNormalScale = 1f;
        private const float kBonusPulseScale = 0.5f;

        private Random random = new Random();

        /// <summary>
        /// Starts at -1 so that the first Update sees a difference from Level.GetScore() and
        /// formats m_ScoreText.
        /// </summary>
        private int m_Score = -1;
        private string m_ScoreText = "";
        private int m_BonusScore = 0;
        private string m_BonusScoreText = "";

        /// <summary>
        /// Button icons indexed A, B, X, Y as loaded. The "On" set is drawn over them with alpha
        /// tied to how lit the panel is.
        /// </summary>
        Rectangle[] m_ButtonSprites = new Rectangle[4];
        Rectangle[] m_ButtonSpritesOn = new Rectangle[4];

        private const float kDangerXOffset = 96f;
        private const float kDangerYOffset = 96f;

        /// <summary>
        /// Index 0 is the left-facing marker, used and rotated by π for pointers on the left half
        /// of the screen; index 1 is for the right half.
        /// </summary>
        Rectangle[] m_DangerTextures = new Rectangle[2];

        /// <summary>
        /// Alpha of the bonus text, moving toward 0 when there is no bonus or the level has ended
        /// and toward 1 otherwise.
        /// </summary>
        float m_BonusScoreFade = 0;
        /// <summary>
        /// Pulse phase 0..1 of the bonus text. A new bonus restarts it without a jump in scale.
        /// </summary>
        float m_BonusScorePulse = 0;
        SpriteFont m_HudFont;
        SpriteFont m_PopupFont;
        Texture2D m_BGTexture;

        /// <summary>
        /// Maps level sound types to audio cues. PlaySound plays nothing for a type that is not in
        /// this map.
        /// </summary>
        Dictionary<SoundType, AudioComponent.SFX> m_SFXMap = new Dictionary<SoundType, AudioComponent.SFX>();

        /// <summary>
        /// Starts at -1 so that the attacks text is formatted on the first Update.
        /// </summary>
        int m_LastNumAttacks = -1;
        string m_NumAttacksText = "";

        /// <summary>
        /// Peak camera offset in world units at the start of a shake, scaled down by distance in
        /// ShakeScreen.
        /// </summary>
        const float kScreenShakeAmount = 10f;
        /// <summary>
        /// A shake lasts 1 s of level time. The 0.5 s delay only starts counting after it ends, so
        /// shakes begin at least 1.5 s apart.
        /// </summary>
        const float kScreenShakeTime = 1f;
        const float kScreenShakeMinDelay = 0.5f;
        /// <summary>
        /// Explosions closer than this measured distance shake at full strength. Beyond it the
        /// strength drops by 0.002 per unit, reaching zero 500 units further out.
        /// </summary>
        const float kMinDistanceForShakeTrailOff = 1000f;
        const float kScreenShakeTrailOff = 0.002f;

        /// <summary>
        /// Thirty consecutive sprite frames of the lanvavik machine. DrawScientists picks one from
        /// m_LanvaVikMachineAnimTimer.
        /// </summary>
        Rectangle[] m_LanvaVikMachineTextures;
        /// <summary>
        /// Loop phase 0..1 of the machine animation. One loop takes a second of level time.
        /// </summary>
        float m_LanvaVikMachineAnimTimer = 0f;
        const float kLanvaVikMachineAnimSpeed = 1f;

        /// <summary>
        /// Cooldown before the warning sound may play again. It counts down only while no danger
        /// pointers exist.
        /// </summary>
        float m_TimeSinceLastDangerSound = 0f;
        /// <summary>
        /// Counts down only after m_ScreenShakeTimer reaches zero. ShakeScreen starts a new shake
        /// only when it is zero.
        /// </summary>
        float m_ScreenShakeDelay = 0f;
        float m_ScreenShakeTimer = 0f;
        /// <summary>
        /// Strength 0..1 of the current shake, taken from the nearest explosion when the shake
        /// starts.
        /// </summary>
        float m_ScreenShakeScale = 0f;

        /// <summary>
        /// Camera pan from m_TutorialCameraPos1 to m_TutorialCameraPos2. The pan runs while Pos2
        /// has a value, and m_TutorialCameraPanTime goes 0..1.
        /// </summary>
        Vector2 m_TutorialCameraPos1;
        Vector2? m_TutorialCameraPos2;
        float m_TutorialCameraPanTime;
        const float kTutorialCameraPanSpeed = 2;

        /// <summary>
        /// Active tutorial gate. While set, cursor methods ask it what is allowed, and Update hands
        /// input to its wait condition instead of the gameplay states.
        /// </summary>
        TutorialPause m_TutorialPause;
        /// <summary>
        /// Copied from the tutorial's PauseLevel. The inactive-screen branch of Update freezes
        /// level time while it is set.
        /// </summary>
        bool m_TutorialHasPausedLevel;
        /// <summary>
        /// World-space rectangle drawn by DrawTutorialHighlights, or null for none.
        /// </summary>
        Rectangle? m_TutorialHighlight;

        Rectangle m_CursorNoRect;

        /// <summary>
        /// Popup words indexed by PlaySound: bonus kills 2, 3, 4 and 5 show entries 0, 1, 2 and 3,
        /// so the order added in the constructor matters.
        /// </summary>
        List<PopupPowerupText> m_PopupText = new List<PopupPowerupText>();

        /// <summary>
        /// Rates per second for the bonus text fade and pulse. A pulse lasts one second.
        /// </summary>
        const float kBonusScoreFadeInSpeed = 1.5f;
        const float kBonusScoreFadeOutSpeed = 2.5f;
        
        const float kBonusScorePulseSpeed = 1f;

        /// <summary>
        /// Queue of tutorials built by SetupTutorials and polled by UpdateTutorials.
        /// </summary>
        Tutorials m_Tutorials = new Tutorials();

        Rectangle m_KineticBlasterChargeSprite;
        bool m_PlayedHighScoreSound = false;

        public GameplayScreen(string LevelName, int Location, int LevelIndex)
        {
            m_LevelName = LevelName;
            // A 1.5 s fade in. Draw darkens the back buffer while TransitionPosition is above
            // zero.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.Zero;

            m_Location = Location;
            m_LevelIndex = LevelIndex;

            // Order must match the index mapping in PlaySound.
            m_PopupText.Add(new PopupPowerupText("OUCHO!"));
            m_PopupText.Add(new PopupPowerupText("YEAH!"));
            m_PopupText.Add(new PopupPowerupText("AWESOME!"));
            m_PopupText.Add(new PopupPowerupText("MANTASTIC!"));

            // m_Level is still null here. SetPlayState skips the level checks for a null level,
            // and Main needs no setup.
            SetPlayState(PlayState.Main);
        }

        void LoadThrowingLanvaVikContent(ContentManager Content)
        {
            // Needs m_Sprites and m_Level loaded first, which LoadContent does before calling
            // this.
            m_LanvaVikBGSprite = m_Sprites.SourceRectangle("Spice Select BG");

            m_LanvaVikBottleSpriteRect = m_Sprites.SourceRectangle(m_Level.LanvaVikBottleSpriteName);
            Vector2 lanvaVikHudSize = new Vector2(m_LanvaVikBGSprite.Width, m_LanvaVikBGSprite.Height);
            // Click box centred on kLanvaVikHudPos with the background sprite's size.
            m_LanvaVikHudAABB = new Rectangle(
                (int)(kLanvaVikHudPos.X - 0.5f * lanvaVikHudSize.X), 
                (int)(kLanvaVikHudPos.Y - 0.5f * lanvaVikHudSize.Y), 
                (int)(lanvaVikHudSize.X),
                (int)(lanvaVikHudSize.Y));
        }
        /// <summary>
        /// Picks the lanvavik cursor. Over an object, or over the powerup box around either
        /// scientist, the bottle powers something up. Anywhere else it is thrown.
        /// </summary>
        void UpdateThrowingLanvaVikCursor()
        {
            if (m_CurrentPlayState == PlayState.ThrowingLanvaVik)
            {
                // A tutorial can veto throwing at this point. The "no" cursor is then shown and no
                // tooltip is set.
                if (m_TutorialPause != null && !m_TutorialPause.CanThrowLanvaVik(CursorPosInWorldSpace()))
                {
                    m_CursorInnerSpriteRect = m_CursorNoRect;
                    return;
                }
                bool CanPowerUp = false;
                // Hovering an object counts as a powerup and is checked before either scientist
                // box.
                if (m_Level.CursorOverObject(CursorPosInWorldSpace()) != null)
                {
                    CanPowerUp = true;
                    m_CursorTooltip = kCursorTooltipPowerUp;
                }
                else
                {
                    Vector2 CursorPos = CursorPosInWorldSpace();

                    // The scientist's powerup box reaches 5 units either side and 10 units up and
                    // down from the model origin. The Denali box reaches from -15 to 25 across and
                    // from -10 to 15 up. These must match the boxes in UpdateThrowingLanvaVik.
                    Vector2 MinPowerOffset = new Vector2(-0.5f, -1) * 10f;
                    Vector2 MaxPowerOffset = new Vector2(0.5f, 1) * 10f;

                    // The box follows the model's current world translation.
                    Vector2 ScientistPos = new Vector2(m_ScientistModel.WorldPosition.Translation.X, m_ScientistModel.WorldPosition.Translation.Y);
                    Vector2 MinPower = MinPowerOffset + ScientistPos;
                    Vector2 MaxPower = MaxPowerOffset + ScientistPos;

                    AABB ScientistPowerupAABB = new AABB(ref MinPower, ref MaxPower);

                    Vector2 MinPowerOffsetD = new Vector2(-1.5f, -1f) * 10f;
                    Vector2 MaxPowerOffsetD = new Vector2(2.5f, 1.5f) * 10f;

                    Vector2 DenaliPos = new Vector2(m_DrDenaliModel.WorldPosition.Translation.X, m_DrDenaliModel.WorldPosition.Translation.Y);
                    Vector2 MinPowerD = MinPowerOffsetD + DenaliPos;
                    Vector2 MaxPowerD = MaxPowerOffsetD + DenaliPos;


                    AABB DenaliPowerAABB = new AABB(ref MinPowerD, ref MaxPowerD);
                    // With the positions set in LoadContent, the scientist box spans x 22.5..32.5
                    // and y 0..20, and the Denali box spans x -21.5..18.5 and y 0..25, so they do
                    // not overlap. If both ever contained the cursor, the Denali tooltip would win
                    // because it is checked second.
                    if (ScientistPowerupAABB.Contains(CursorPos))
                    {
                        CanPowerUp = true;
                        m_CursorTooltip = kCursorTooltipPowerUpScientist;
                    }
                    if (DenaliPowerAABB.Contains(CursorPos))
                    {
                        CanPowerUp = true;
                        m_CursorTooltip = kCursorTooltipPowerUpDenali;
                    }
                }

                if (CanPowerUp)
                {
                    // We want to use up some lanvavik
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Lanvavik");
                }
                else
                {
                    // We want to throw some lanvavik
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Spicethrow");
                    m_CursorTooltip = kCursorTooltipThrow;
                }
            }
        }
        /// <summary>
        /// Handles input in ThrowingLanvaVik and animates the bottle wobble and panel shade in
        /// every state. It is called with null input while the screen is inactive or a tutorial
        /// pause holds input, and then only the animation part runs.
        /// </summary>
        void UpdateThrowingLanvaVik(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.ThrowingLanvaVik && inputState != null)
            {
                PlayerIndex player;
                // Several presses in one frame each call SetPlayState. Only the last call's state
                // survives, because SetPlayState overwrites m_NextPlayState.
                if (inputState.IsNewButtonPress(Buttons.X, ControllingPlayer, out player))
                {
                    SetPlayState(PlayState.SelectingObject);
                }
                if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                {
                    SetPlayState(PlayState.SelectingConnector);
                }
                if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                {
                    //Cancel
                    SetPlayState(PlayState.Main);
                }
                if (inputState.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player))
                {
                    SetPlayState(PlayState.Main);
                }
                // A finished level cancels the mode before A can spend a bottle.
                if (m_Level.LevelFailed
                    || m_Level.LevelCompleted)
                {
                    SetPlayState(PlayState.Main);
                    return;
                }
                // A always returns to Main, whether or not a bottle was used.
                if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player))
                {
                    if (m_Level.NumLanvaVikBottles > 0)
                    {
                        Vector2 CursorPos = CursorPosInWorldSpace();

                        Vector2 MinPowerOffset = new Vector2(-0.5f, -1) * 10f;
                        Vector2 MaxPowerOffset = new Vector2(0.5f, 1) * 10f;

                        Vector2 ScientistPos = new Vector2(m_ScientistModel.WorldPosition.Translation.X, m_ScientistModel.WorldPosition.Translation.Y);
                        Vector2 MinPower = MinPowerOffset + ScientistPos;
                        Vector2 MaxPower = MaxPowerOffset + ScientistPos;

                        AABB ScientistPowerupAABB = new AABB(ref MinPower, ref MaxPower);

                        Vector2 MinPowerOffsetD = new Vector2(-1.5f, -1f) * 10f;
                        Vector2 MaxPowerOffsetD = new Vector2(2.5f, 1.5f) * 10f;

                        Vector2 DenaliPos = new Vector2(m_DrDenaliModel.WorldPosition.Translation.X, m_DrDenaliModel.WorldPosition.Translation.Y);
                        Vector2 MinPowerD = MinPowerOffsetD + DenaliPos;
                        Vector2 MaxPowerD = MaxPowerOffsetD + DenaliPos;

                        AABB DenaliPowerAABB = new AABB(ref MinPowerD, ref MaxPowerD);
                        // Priority order: scientist box, then Denali box, then a throw at the
                        // cursor. The boxes match the cursor preview in
                        // UpdateThrowingLanvaVikCursor.
                        if (ScientistPowerupAABB.Contains(CursorPos))
                        {
                            //Power up the scientist
                            m_Level.CreateLanvaVikPowerup(PoweringUpLanvaVik.LanvaVikPowerupType.PowerupKineticBlaster);
                            // Queued with SetNextClip, so it follows the current clip. The
                            // PowerupFinished event returns the model to Idle.
                            m_ScientistModel.AnimPlayer.SetNextClip(m_ScientistModel.AnimPlayer.SkinningData.AnimationClips["Powerup"]);
                        }
                        else if (DenaliPowerAABB.Contains(CursorPos))
                        {
                            // Denali cannot start a powerup mid-throw. The A press is still
                            // consumed and the state still returns to Main.
                            if (!m_DrDenaliThrowing)
                            {
                                //Power up the dr. denali
                                m_Level.CreateLanvaVikPowerup(PoweringUpLanvaVik.LanvaVikPowerupType.IncreaseFreshnessRadius);
                                m_DrDenaliModel.AnimPlayer.SetNextClip(m_DrDenaliModel.AnimPlayer.SkinningData.AnimationClips["Powerup"]);
                            }
                        }
                        else
                        {
                            if (!m_DrDenaliThrowing)
                            {
                                m_DrDenaliThrowTarget = CursorPosInWorldSpace();
                                // Only a true result starts the throw animation. The bottle itself
                                // is launched later by DrDenaliThrowRelease at the animation's
                                // release event, using m_DrDenaliThrowTarget.
                                if (m_Level.UseUpLanvaVikForThrowing(m_DrDenaliThrowTarget))
                                {
                                    //Throw at point
                                    m_DrDenaliModel.AnimPlayer.SetNextClip(m_DrDenaliModel.AnimPlayer.SkinningData.AnimationClips["Throw"]);
                                    m_DrDenaliThrowing = true;
                                }
                            }
                        }
                    }
                    SetPlayState(PlayState.Main);
                }
            }

            // In this mode the phase cycles without end, wrapping by 2π.
            if (m_CurrentPlayState == PlayState.ThrowingLanvaVik)
            {
                m_LanvaVikBottleWobble += DeltaTime * kLanvaVikBottleWobbleSpeed;
                if (m_LanvaVikBottleWobble > Math.PI * 2)
                {
                    m_LanvaVikBottleWobble -= (float)(Math.PI * 2);
                }
            }
            else
            {
                // Outside the mode the wobble finishes its current cycle and then rests at 0, so
                // the bottles settle upright, since sin(0) = 0.
                if (m_LanvaVikBottleWobble != 0)
                {
                    m_LanvaVikBottleWobble += DeltaTime * kLanvaVikBottleWobbleSpeed;
                    if (m_LanvaVikBottleWobble > Math.PI * 2)
                    {
                        m_LanvaVikBottleWobble = 0;
                    }
                }
            }

            float Target = kLanvaVikBottleDeselectColour;
            if (m_CurrentPlayState == PlayState.ThrowingLanvaVik)
            {
                Target = 1;
            }
            // Eases the shade toward its target by 10 times the gap per second, with a gap of at
            // least 0.2. Example at 1/60 s: from 0.75 toward 1 the first step is 0.25 * 10/60 ≈
            // 0.042. Once within 0.2 each step is 0.033, and the clamp below stops any overshoot.
            float DrawColourChange = Target - m_LanvaVikDrawColour;

            if (DrawColourChange < 0 && DrawColourChange > -kLanvaVikBottleMinDrawColourChange)
                DrawColourChange = -kLanvaVikBottleMinDrawColourChange;
            if (DrawColourChange > 0 && DrawColourChange < kLanvaVikBottleMinDrawColourChange)
                DrawColourChange = kLanvaVikBottleMinDrawColourChange;

            m_LanvaVikDrawColour += DrawColourChange * DeltaTime * kLanvaVikBottleDeselectDrawColourSpeed;

            if (m_LanvaVikDrawColour < kLanvaVikBottleDeselectColour)
                m_LanvaVikDrawColour = kLanvaVikBottleDeselectColour;
            if (m_LanvaVikDrawColour > 1)
                m_LanvaVikDrawColour = 1;
        }
        /// <summary>
        /// Draws the lanvavik panel every frame in all states, then any bottles flying between the
        /// HUD, the screen centre and their target.
        /// </summary>
        void DrawThrowingLanvaVik()
        {
            float DrawScale = 1;
            Vector2 hudStart = kLanvaVikHudPos;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Deferred,
                       SaveStateMode.None);

            spriteBatch.Draw(m_Sprites.Texture, hudStart, m_LanvaVikBGSprite, new Color(m_LanvaVikDrawColour, m_LanvaVikDrawColour, m_LanvaVikDrawColour, 1), 0,
                new Vector2(0.5f * m_LanvaVikBGSprite.Width, 0.5f * m_LanvaVikBGSprite.Height), DrawScale, SpriteEffects.None, 0);

            spriteBatch.Draw(m_Sprites.Texture, hudStart + kLanvaVikButtonHudPos, m_ButtonSprites[3], Color.White);
                    
            // Maps the panel shade 0.75..1 to alpha 0..1 for the lit Y icon, so the icon lights up
            // as the panel brightens.
            float ButtonFade = (m_LanvaVikDrawColour - kLanvaVikBottleDeselectColour) / (1 - kLanvaVikBottleDeselectColour);
            spriteBatch.Draw(m_Sprites.Texture, hudStart + kLanvaVikButtonHudPos, m_ButtonSpritesOn[3], new Color(1, 1, 1, ButtonFade));

            // Centres the stack vertically. Example with 3 bottles: -8 * 2 * 0.5 = -8, so bottles
            // land at y 584, 592 and 600.
            hudStart.Y -= kLanvaVikBottleSpacing * (m_Level.NumLanvaVikBottles - 1) * 0.5f * DrawScale;

            // Draw bottles
            for (int i = 0; i < m_Level.NumLanvaVikBottles; ++i)
            {
                spriteBatch.Draw(m_Sprites.Texture, hudStart, m_LanvaVikBottleSpriteRect,
                        new Color(m_LanvaVikDrawColour, m_LanvaVikDrawColour, m_LanvaVikDrawColour, 1),
                        (float)Math.Sin(m_LanvaVikBottleWobble) * kLanvaVikBottleWobbleAmount ,                                                     
                        new Vector2(0.5f * m_LanvaVikBottleSpriteRect.Width, 0.5f * m_LanvaVikBottleSpriteRect.Height),
                        kLanvaVikBottleInventoryScale * DrawScale, SpriteEffects.None, 0);
                // After the loop hudStart sits one spacing below the last bottle (608 in the
                // 3-bottle example). The MovingFromHud case below starts from that point.
                hudStart.Y += kLanvaVikBottleSpacing * DrawScale;
            }

            foreach (PoweringUpLanvaVik CurrentLanvaVik in m_Level.LanvaVikPowerups)
            {
                Vector2 StartPos = new Vector2();
                Vector2 EndPos = new Vector2();

                float StartScale = 1;
                float EndScale = 1;

                float StartRotation = 0;
                float EndRotation = 0;

                bool show = true;
                // Sine easing: sin(t * π/2) leaves fast and settles slowly as Timer goes from 0 to
                // 1.
                float LerpAmount = (float)Math.Sin(CurrentLanvaVik.Timer * 0.5f * Math.PI);

                switch (CurrentLanvaVik.CurrentState)
                {
                    case PoweringUpLanvaVik.State.MovingFromHud:
                        StartPos = hudStart;
                        EndPos = new Vector2(kBackBufferWidth / 2, kBackBufferHeight / 2);
                        StartScale = kLanvaVikBottleInventoryScale * DrawScale;
                        EndScale = kLanvaVikOnScreenScale1;

                        StartRotation = (float)Math.Sin(m_LanvaVikBottleWobble) * kLanvaVikBottleWobbleAmount + kLanvaVikSpinOnscreenRotations;
                        EndRotation = 0;
                        break;
                    case PoweringUpLanvaVik.State.ShowingOnScreen:
                        StartPos = new Vector2(kBackBufferWidth / 2, kBackBufferHeight / 2);
                        EndPos = StartPos;
                        StartScale = kLanvaVikOnScreenScale1;
                        EndScale = kLanvaVikOnScreenScale2;
                        // sin(t * π) rises to 1 and falls back to 0 as Timer goes 0..1, so the
                        // bottle swells from 0.6 to 0.75 and returns to 0.6.
                        LerpAmount = (float)Math.Sin(CurrentLanvaVik.Timer * (float)Math.PI);
                        
                        StartRotation = EndRotation = 0;
                        break;
                    case PoweringUpLanvaVik.State.GoingToTarget:
                        StartPos = new Vector2(kBackBufferWidth / 2, kBackBufferHeight / 2);
                        // The target is a world point, converted to screen pixels every frame so
                        // the bottle tracks camera motion.
                        EndPos = GetScreenPos(CurrentLanvaVik.TargetPosition);
                        StartScale = kLanvaVikOnScreenScale1;
                        EndScale = kLanvaVikBottleInventoryScale * DrawScale;

                        StartRotation = 0;
                        // Starts level and turns back by the same spin, so the bottle unwinds on
                        // its way in.
                        EndRotation = -((float)Math.Sin(m_LanvaVikBottleWobble) * kLanvaVikBottleWobbleAmount + kLanvaVikSpinOnscreenRotations);
                        break;
                    case PoweringUpLanvaVik.State.ReadyToUse:
                        show = false;
                        break;
                    default:
                        break;
                }

                if (show)
                {
                    spriteBatch.Draw(m_Sprites.Texture, Vector2.Lerp(StartPos, EndPos, LerpAmount), m_LanvaVikBottleSpriteRect,
                            Color.White, MathHelper.Lerp(StartRotation, EndRotation, LerpAmount),
                            new Vector2(0.5f * m_LanvaVikBottleSpriteRect.Width, 0.5f * m_LanvaVikBottleSpriteRect.Height),
                            MathHelper.Lerp(StartScale, EndScale, LerpAmount), SpriteEffects.None, 0);
                }
            }

            spriteBatch.End();
        }
        /// <summary>
        /// Starts a throw at the cursor like the throw branch of A, but skips the mode and
        /// powerup-box checks. It returns true and goes to Main only when a bottle was actually
        /// used.
        /// </summary>
        public bool ForceThrowLanvaVik()
        {
            if (!m_DrDenaliThrowing)
            {
                m_DrDenaliThrowTarget = CursorPosInWorldSpace();
                if (m_Level.UseUpLanvaVikForThrowing(m_DrDenaliThrowTarget))
                {
                    //Throw at point
                    m_DrDenaliModel.AnimPlayer.SetNextClip(m_DrDenaliModel.AnimPlayer.SkinningData.AnimationClips["Throw"]);
                    m_DrDenaliThrowing = true;
                    SetPlayState(PlayState.Main);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Cursor feedback for PlacingObject: hanging from a connector takes precedence over a
        /// plain placement.
        /// </summary>
        void UpdatePlacingObjectCursor()
        {
            if (m_CurrentPlayState == PlayState.PlacingObject)
            {
                // The check uses the object type and current rotation, so rotating the held object
                // can change the result.
                if (m_Level.ObjectWillBeUnderConnector(m_ObjectTypeToPlace.TypeID, CursorPosInWorldSpace(), m_ObjectRotation) != null)
                {
                    // We will be hanging from the connector so we should show a good cursor here
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                    m_CursorTooltip = kCursorTooltipHangFromConnector;
                    return;
                }
                else
                {
                    if (m_Level.CanPlaceObject(CursorPosInWorldSpace()))
                    {
                        // We can place somewhere
                        m_CursorTooltip = kCursorTooltipPlaceObject;
                    }
                }
            }
        }
        void UpdatePlacingObject(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.PlacingObject && inputState != null)
            {
                // Both triggers are read each frame, so pulling both turns by their difference.
                m_ObjectRotation += inputState.CurrentGamePadStates[(int)ControllingPlayer].Triggers.Right * DeltaTime * kPlacingRotationSpeed;
                m_ObjectRotation -= inputState.CurrentGamePadStates[(int)ControllingPlayer].Triggers.Left * DeltaTime * kPlacingRotationSpeed;

                PlayerIndex player;
                if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player))
                {
                    // Place object
                    if (m_Level.CanPlaceObject(CursorPosInWorldSpace()))
                    {
                        m_Level.CreateObject(m_ObjectTypeToPlace.TypeID, CursorPosInWorldSpace(), m_ObjectRotation);
                        SetPlayState(PlayState.SelectingObject);
                    }
                }
                if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                {
                    SetPlayState(PlayState.SelectingConnector);
                }
                if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                {
                    if (m_Level.HasLanvaVikCharged())
                    {
                        SetPlayState(PlayState.ThrowingLanvaVik);
                    }
                }
            }
        }
        /// <summary>
        /// Draws the held object as a half-transparent ghost at the cursor, tinted red where it
        /// cannot be placed.
        /// </summary>
        void DrawPlacingObject()
        {
            if (m_CurrentPlayState == PlayState.PlacingObject)
            {
                // Draw the object we will place at the cursor pos
                Color drawColour = new Color(1, 1, 1, 0.5f);

                if (!m_Level.CanPlaceObject(CursorPosInWorldSpace()))
                {
                    drawColour = new Color(1, 0.25f, 0.25f, 0.5f);
                }


                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                           SpriteSortMode.Deferred,
                           SaveStateMode.None);


                Rectangle theBox = m_Sprites.SourceRectangle(m_Level.ObjectTypes[m_ObjectTypeToPlace.TypeID].GetRenderName());

                // Drawn at world scale (10 * m_DrawScale / 64) so the ghost matches the size the
                // placed object will have.
                spriteBatch.Draw(m_Sprites.Texture, m_CursorPos, theBox,
                        drawColour, 
                        m_ObjectRotation,
                        new Vector2(0.5f * theBox.Width, 0.5f * theBox.Height),
                        10f * m_DrawScale / kObjectUnitSize, SpriteEffects.None, 0);

                spriteBatch.End();
            }
        }
        /// <summary>
        /// Runs PlacingConnectorEnd: keeps the start glued to its body, and on A creates the
        /// connector and decides whether it is finished or must be dragged.
        /// </summary>
        void UpdatePlacingConnectorEnd(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.PlacingConnectorEnd)
            {
                //Update the position of the connection start in case we follow it
                if (m_ConnectorStartAttachedObject != null)
                {
                    // A destroyed start object cancels back to SelectingConnector, so no connector
                    // is created on a dead body.
                    if (m_ConnectorStartAttachedObject.IsDestroyed)
                    {
                        // Close up the connector
                        SetPlayState(PlayState.SelectingConnector);
                        return;
                    }

                    m_ConnectorStartPos = m_ConnectorStartAttachedObject.PhysicsBody.GetWorldPosition(m_LocalConnectorStart);
                }
                else
                {
                    // Reached only when no start object is set, so the block is the attachment
                    // here.
                    if (m_ConnectorStartAttachedBlock.Destroyed)
                    {
                        // Close up the connector
                        SetPlayState(PlayState.SelectingConnector);
                        return;
                    }

                    m_ConnectorStartPos = m_ConnectorStartAttachedBlock.PhysicsBody.GetWorldPosition(m_LocalConnectorStart);
                }

                if (inputState != null)
                {
                    PlayerIndex player;
                    if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player))
                    {
                        // Too short a connector cancels to SelectingObject, not
                        // SelectingConnector.
                        if (Vector2.Distance(m_ConnectorStartPos, CursorPosInWorldSpace()) <= kMinConnectorLength)
                        {
                            SetPlayState(PlayState.SelectingObject);
                            return;
                        }

                        // Ending over a block is refused only when the start was also a block, so
                        // block-to-block connectors cannot be made. In that case A does nothing.
                        if (m_Level.CursorOverBlock(CursorPosInWorldSpace()) == null
                            || m_ConnectorStartAttachedBlock == null)
                        {
                            // Not over a block so it's fine
                            // Create connector
                            m_DraggingConnector = m_Level.CreateConnector(m_ConnectorTypeToPlace, m_ConnectorStartPos, CursorPosInWorldSpace(), 0);

                            // ConnectedBody2 is set when the end landed on something. The
                            // connector activates only if the start also has a body.
                            if (m_DraggingConnector.Path.ConnectedBody2 != null)
                            {
                                // Connected both ways, we're good
                                if (m_DraggingConnector.Path.ConnectedBody1 != null)
                                {
                                    m_DraggingConnector.Activate();
                                }

                                SetPlayState(PlayState.Main);
                            }
                            else if (m_ConnectorStartAttachedBlock != null)
                            {
                                // Started on a block which we assume is static
                                if (m_DraggingConnector.Path.ConnectedBody1 != null)
                                {
                                    m_DraggingConnector.Activate();
                                }

                                SetPlayState(PlayState.Main);
                            }
                            else
                            {
                                //Go to dragging the connector
                                SetPlayState(PlayState.DraggingConnector);
                            }
                        }
                    }
                    if (inputState.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player))
                    {
                        SetPlayState(PlayState.Main);
                    }
                    if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                    {
                        SetPlayState(PlayState.SelectingConnector);
                    }
                    if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                    {
                        if (m_Level.HasLanvaVikCharged())
                        {
                            SetPlayState(PlayState.ThrowingLanvaVik);
                        }
                    }
                    if (inputState.IsNewButtonPress(Buttons.X, ControllingPlayer, out player))
                    {
                        SetPlayState(PlayState.SelectingObject);
                    }
                }
                // A finished level drops back to Main even without input.
                if (m_Level.LevelFailed || m_Level.LevelCompleted)
                {
                    SetPlayState(PlayState.Main);
                }
            }
        }
        void UpdatePlacingConnectorEndCursor()
        {
            if (m_CurrentPlayState == PlayState.PlacingConnectorEnd)
            {
                if (m_TutorialPause != null && !m_TutorialPause.CanPlaceConnector(CursorPosInWorldSpace()))
                {
                    m_CursorInnerSpriteRect = m_CursorNoRect;
                    return;
                }
                // The start object's own body is passed in so that the object under the start is
                // not reported as an end target.
                Body ObjectBody = null;
                bool bStartedOnBlock = (m_ConnectorStartAttachedBlock != null);
                if (m_ConnectorStartAttachedObject != null)
                {
                    ObjectBody = m_ConnectorStartAttachedObject.PhysicsBody;
                }
                if (m_Level.CursorOverObject(CursorPosInWorldSpace(), ObjectBody) != null)
                {
                    // We will be hanging from the object so we should show a good cursor here
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                    m_CursorTooltip = kCursorTooltipConnectToObject;
                    return;
                }
                else if (m_Level.CursorOverBlock(CursorPosInWorldSpace()) != null
                        && !bStartedOnBlock)
                {
                    // We will be hanging from a block so we should show a good cursor here
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                    m_CursorTooltip = kCursorTooltipConnectToBlock;
                    return;
                }
                else
                {
                    // We want a hookey shaped cursor
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[m_ConnectorTypeToPlace].GetSelectorSpriteName());
                    m_CursorTooltip = kCursorTooltipPlaceConnectorEnd;
                }
            }
        }
        /// <summary>
        /// Previews the connector as a chain of stretched segments from the start to the cursor,
        /// with an end cap at each side.
        /// </summary>
        void DrawPlacingConnectorEnd()
        {
            if (m_CurrentPlayState == PlayState.PlacingConnectorEnd)
            {
                //Draw a connector from the previous connector place to the cursor
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                           SpriteSortMode.Deferred,
                           SaveStateMode.None);

                Rectangle endBox = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[m_ConnectorTypeToPlace].GetEndSpriteName());
                Rectangle theBox = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[m_ConnectorTypeToPlace].GetStretchSpriteName());

                float rotation = 0;

                Vector2 Difference = (CursorPosInWorldSpace() - m_ConnectorStartPos);
                float Length = Difference.Length();
                // Below 0.0001 world units the direction stays at angle 0.
                if (Length > 0.0001f)
                {
                    rotation = (float)Math.Atan2(Difference.Y, Difference.X);
                }

                // Roughly 1.75 segments per 10 world units. Example: a length of 20 gives
                // (int)(3.5) + 1 = 4 segments, each a quarter of the difference.
                int NumBoxes = (int)(Length * 1.75f / 10f) + 1;

                float fTimeBetween = 1.0f / NumBoxes;

                Vector2 Step = Difference * fTimeBetween;

                Vector2 SegmentStart = m_ConnectorStartPos;

                for (float Time = 0; Time < 1.0f; Time += fTimeBetween)
                {
                    // X stretches the segment sprite to one segment's length in pixels. Y uses the
                    // world-unit sprite scale so the rope keeps its thickness.
                    Vector2 Scale = new Vector2((m_DrawScale * fTimeBetween) * Length / theBox.Width, (m_DrawScale / kObjectUnitSize * 10f));
                    // The angle is negated because world y points up while screen y points down.
                    spriteBatch.Draw(m_Sprites.Texture, GetScreenPos(SegmentStart + 0.5f*Step), theBox, Color.White, -rotation,
                    new Vector2(0.5f * theBox.Width, 0.5f * theBox.Height), 
                    Scale, SpriteEffects.None, 0);

                    SegmentStart += Step;
                }

                spriteBatch.Draw(m_Sprites.Texture, GetScreenPos(m_ConnectorStartPos), endBox, Color.White, MathHelper.PiOver2 - rotation,
                    new Vector2(0.5f * endBox.Width, 0.5f * endBox.Height), 10f * m_DrawScale / kObjectUnitSize, SpriteEffects.None, 0);

                // The cursor end is drawn a half turn from the start cap, so the two caps face
                // each other.
                spriteBatch.Draw(m_Sprites.Texture, m_CursorPos, endBox, Color.White, 1.5f * MathHelper.Pi - rotation,
                    new Vector2(0.5f * endBox.Width, 0.5f * endBox.Height), 10f * m_DrawScale / kObjectUnitSize, SpriteEffects.None, 0);

                spriteBatch.End();
            }
        }
        public Vector2 ConnectorStartPos
        {
            get{return m_ConnectorStartPos;}
        }
        public GameLevelBlock ConnectorStartAttachedBlock
        {
            get { return m_ConnectorStartAttachedBlock; }
        }
        /// <summary>
        /// Handles A in PlacingConnectorStart: fixes the connector start on an object or block
        /// under the cursor and moves to PlacingConnectorEnd.
        /// </summary>
        void UpdatePlacingConnectorStart(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.PlacingConnectorStart && inputState != null)
            {
                PlayerIndex player;
                if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player))
                {
                    // Are we over an object or block
                    Vector2 ObjectPos = CursorPosInWorldSpace();
                    // The position goes in by ref, and the object's local start is taken from
                    // ObjectPos after this call, while the world start below uses the cursor
                    // position.
                    m_ConnectorStartAttachedObject = m_Level.CursorOverObject(ref ObjectPos);
                    m_ConnectorStartAttachedBlock = m_Level.CursorOverBlock(CursorPosInWorldSpace());
                    if (m_ConnectorStartAttachedObject != null
                        || m_ConnectorStartAttachedBlock != null)
                    {
                        if (m_ConnectorStartAttachedObject != null)
                        {
                            m_LocalConnectorStart = m_ConnectorStartAttachedObject.PhysicsBody.GetLocalPosition(ObjectPos);
                        }
                        else
                        {
                            m_LocalConnectorStart = m_ConnectorStartAttachedBlock.PhysicsBody.GetLocalPosition(CursorPosInWorldSpace());
                        }
                        m_ConnectorStartPos = CursorPosInWorldSpace();
                        SetPlayState(PlayState.PlacingConnectorEnd);
                    }
                }
                if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                {
                    SetPlayState(PlayState.SelectingConnector);
                }
                if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                {
                    if (m_Level.HasLanvaVikCharged())
                    {
                        SetPlayState(PlayState.ThrowingLanvaVik);
                    }
                }
                if (inputState.IsNewButtonPress(Buttons.X, ControllingPlayer, out player))
                {
                    SetPlayState(PlayState.SelectingObject);
                }
            }
        }
        void UpdatePlacingConnectorStartCursor()
        {
            if (m_CurrentPlayState == PlayState.PlacingConnectorStart)
            {
                // Object under the cursor takes precedence over a block.
                if (m_Level.CursorOverObject(CursorPosInWorldSpace()) != null)
                {
                    // We will be hanging from the object so we should show a good cursor here
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                    m_CursorTooltip = kCursorTooltipConnectToObject;
                }
                else if (m_Level.CursorOverBlock(CursorPosInWorldSpace()) != null)
                {
                    // We will be hanging from a block so we should show a good cursor here
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                    m_CursorTooltip = kCursorTooltipConnectToBlock;
                }
                else
                {
                    // We want a hookey shaped cursor
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[m_ConnectorTypeToPlace].GetSelectorSpriteName());
                }
            }
        }
        void DrawPlacingConnectorStart()
        {
            if (m_CurrentPlayState == PlayState.PlacingConnectorStart)
            {
            }
        }
        /// <summary>
        /// Splits the object panel into three equal click boxes, left to right, all with the
        /// panel's height. Example: were the panel 216 pixels wide, each box would be 72 wide,
        /// starting at x = 476 - 108 = 368.
        /// </summary>
        void LoadSelectingObjectContent(ContentManager Content)
        {
            m_SelectObjectBGSprite = m_Sprites.SourceRectangle("Object Select BG");

            Vector2 objectHudSize = new Vector2(m_SelectObjectBGSprite.Width, m_SelectObjectBGSprite.Height);
            Vector2 objectSectionSize = new Vector2(objectHudSize.X / 3, objectHudSize.Y);

            for (int i = 0; i < 3; i++)
            {
                m_ObjectHudAABB[i] = new Rectangle(
                    (int)(kAvailableObjectsHudPos.X - 0.5f * objectHudSize.X + i * objectSectionSize.X),
                    (int)(kAvailableObjectsHudPos.Y - 0.5f * objectHudSize.Y),
                    (int)(objectSectionSize.X),
                    (int)(objectSectionSize.Y));
            }
        }
        void UpdateSelectingObjectCursor()
        {
            if (m_CurrentPlayState == PlayState.SelectingObject)
            {
                // Reads slot m_CurrentlySelectedObject, which the selection code keeps inside the
                // inventory's range.
                if (m_Level.AvailableObjects[m_CurrentlySelectedObject] == null)
                {
                    // Error? Object isn't there
                    return;
                }
                GameLevelConnector HangingConnector = m_Level.ObjectWillBeUnderConnector(m_Level.AvailableObjects[m_CurrentlySelectedObject].TypeID, CursorPosInWorldSpace(), m_ObjectRotation);

                // The tutorial gate is asked about the connector the object would hang from, which
                // may be null.
                if (m_TutorialPause != null && !m_TutorialPause.CanPlaceObject(HangingConnector))
                {
                    m_CursorInnerSpriteRect = m_CursorNoRect;
                    return;
                }

                if (HangingConnector != null)
                {
                    // We will be hanging from the connector so we should show a good cursor here
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                    m_CursorTooltip = kCursorTooltipHangFromConnector;
                    return;
                }
                else if (m_Level.ObjectWillBeInSuspendZone(m_Level.AvailableObjects[m_CurrentlySelectedObject].TypeID, CursorPosInWorldSpace(), m_ObjectRotation, false))
                {
                    // We will be attached to the object so we should show a good cursor here
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                    m_CursorTooltip = kCursorTooltipAttachToExplosiveObject;
                    return;
                }
                else
                {
                    if (m_Level.CanPlaceObject(CursorPosInWorldSpace()))
                    {
                        // We can place somewhere
                        m_CursorTooltip = kCursorTooltipPlaceObject;
                    }
                }
            }
        }
        /// <summary>
        /// Runs SelectingObject: animates the held item between HUD and cursor, cycles slots with X
        /// and places with A. Outside the mode it only plays the return animations.
        /// </summary>
        void UpdateSelectingObject(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.SelectingObject)
            {
                // Counts down while the selected item flies to the cursor. Reaching 0 lets X cycle
                // again.
                if (m_SelectingObjectGetOutTimer > 0)
                {
                    m_SelectingObjectGetOutTimer -= DeltaTime * kObjectGetOutSpeed;

                    if (m_SelectingObjectGetOutTimer <= 0)
                    {
                        m_CanSelectNextObject = true;
                        m_SelectingObjectGetOutTimer = 0;
                    }
                }
                if (m_SelectingObjectPutBackTimer > 0)
                {
                    m_SelectingObjectPutBackTimer -= DeltaTime * kObjectGetOutSpeed;

                    if (m_SelectingObjectPutBackTimer <= 0)
                    {
                        m_SelectingObjectPutBackTimer = 0;
                    }
                }
                if (inputState != null)
                {
                    PlayerIndex player;
                    // X is ignored until the previous selection has reached the cursor.
                    if (inputState.IsNewButtonPress(Buttons.X, ControllingPlayer, out player) && m_CanSelectNextObject)
                    {
                        m_LastSelectedObject = m_CurrentlySelectedObject;
                        // Skips empty slots. Example with three slots [a, null, c] and slot 0
                        // selected: X moves to slot 2. From slot 2, X runs past the last slot, so
                        // the mode returns to Main with slot 0 selected.
                        do
                        {
                            m_CurrentlySelectedObject++;
                        } while (m_CurrentlySelectedObject < NewtonLevel.Level.kMaxObjectsAvailable 
                        && m_Level.AvailableObjects[m_CurrentlySelectedObject] == null 
                        && m_CurrentlySelectedObject != m_LastSelectedObject);

                        if (m_CurrentlySelectedObject >= NewtonLevel.Level.kMaxObjectsAvailable
                        || m_CurrentlySelectedObject == 0)
                        {
                            SetPlayState(PlayState.Main);
                            m_CurrentlySelectedObject = 0;
                        }

                        // A real change restarts both animations: the new item leaves the HUD and
                        // the old one flies back.
                        if (m_LastSelectedObject != m_CurrentlySelectedObject)
                        {
                            m_CanSelectNextObject = false;
                            m_SelectingObjectGetOutTimer = 1f;
                            m_SelectingObjectPutBackTimer = 1f;
                        }
                    }
                    // Cancel and a finished level both reset the index and restart the animations,
                    // so the item visibly returns to its slot.
                    if (inputState.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player))
                    {
                        //Cancel
                        SetPlayState(PlayState.Main);
                        m_CurrentlySelectedObject = 0;

                        m_CanSelectNextObject = false;
                        m_SelectingObjectGetOutTimer = 1f;
                        m_SelectingObjectPutBackTimer = 1f;
                    }
                    if (m_Level.LevelFailed || m_Level.LevelCompleted)
                    {
                        SetPlayState(PlayState.Main);
                        m_CurrentlySelectedObject = 0;

                        m_CanSelectNextObject = false;
                        m_SelectingObjectGetOutTimer = 1f;
                        m_SelectingObjectPutBackTimer = 1f;
                    }
                    // A also waits for the get-out animation, so an item cannot be placed before
                    // it reaches the cursor.
                    if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player) && m_CanSelectNextObject)
                    {
                        m_ObjectTypeToPlace = m_Level.AvailableObjects[m_CurrentlySelectedObject];

                        // With Commit true, ObjectWillBeInSuspendZone itself creates the object
                        // held in the zone and takes a slot of its type out of the inventory. Only
                        // the plain placement below is then skipped.
                        if (m_Level.CanPlaceObject(CursorPosInWorldSpace())
                            && !m_Level.ObjectWillBeInSuspendZone(m_Level.AvailableObjects[m_CurrentlySelectedObject].TypeID, CursorPosInWorldSpace(), m_ObjectRotation, true))
                        {
                            // Only a plain placement removes the inventory slot here and returns
                            // to Main. The suspend-zone branch takes care of its own slot, per the
                            // comment above.
                            m_Level.CreateObject(m_ObjectTypeToPlace.TypeID, CursorPosInWorldSpace(), m_ObjectRotation);
                            m_SelectingObjectGetOutTimer = 1f;
                            m_SelectingObjectPutBackTimer = 0;
                            m_Level.RemoveAvailableObject(m_CurrentlySelectedObject);
                            SetPlayState(PlayState.Main);
                        }
                    }
                    // Rotation runs every frame of this mode, so the held item can be turned while
                    // the player aims.
                    m_ObjectRotation += inputState.CurrentGamePadStates[(int)ControllingPlayer].Triggers.Right * DeltaTime * kPlacingRotationSpeed;
                    m_ObjectRotation -= inputState.CurrentGamePadStates[(int)ControllingPlayer].Triggers.Left * DeltaTime * kPlacingRotationSpeed;
                    if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                    {
                        SetPlayState(PlayState.SelectingConnector);
                    }
                    if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                    {
                        if (m_Level.HasLanvaVikCharged())
                        {
                            SetPlayState(PlayState.ThrowingLanvaVik);
                        }
                    }
                }
            }
            else
            {
                // Outside the mode the held item drifts back to its HUD slot.
                if (m_SelectingObjectGetOutTimer < 1)
                {
                    m_SelectingObjectGetOutTimer += DeltaTime * kObjectGetOutSpeed;

                    if (m_SelectingObjectGetOutTimer >= 1)
                    {
                        m_SelectingObjectGetOutTimer = 1;
                    }
                }
                if (m_SelectingObjectPutBackTimer > 0)
                {
                    m_SelectingObjectPutBackTimer -= DeltaTime * kObjectGetOutSpeed;

                    if (m_SelectingObjectPutBackTimer <= 0)
                    {
                        m_SelectingObjectPutBackTimer = 0;
                    }
                }
            }
            // Eases the viewed index toward the selected one at 6 times the gap per second, with a
            // gap of at least 0.2. Example: selected 2, viewed 0, 1/60 s gives a step of 0.2. A
            // step that crosses the target snaps onto it.
            float delta = m_CurrentlySelectedObject - m_CurrentlyViewedObject;
            if (delta != 0)
            {
                if (delta > -kObjectSelectMinScrollSpeed && delta < 0)
                {
                    delta = -kObjectSelectMinScrollSpeed;
                }
                if (delta < kObjectSelectMinScrollSpeed && delta > 0)
                {
                    delta = kObjectSelectMinScrollSpeed;
                }
            }
            m_CurrentlyViewedObject += DeltaTime * delta * kObjectSelectScrollSpeed;
            float oldDelta = delta;
            delta = m_CurrentlySelectedObject - m_CurrentlyViewedObject;
            if (oldDelta < 0 && delta > 0
                || oldDelta > 0 && delta < 0)
            {
                m_CurrentlyViewedObject = m_CurrentlySelectedObject;
            }

            // Same shade easing as the lanvavik panel, with a minimum gap of 0.05.
            float target = kObjectSelectDeselectColour;
            if (m_CurrentPlayState == PlayState.SelectingObject)
            {
                target = 1;
            }
            float drawColourChange = target - m_ObjectSelectDrawColour;

            if (drawColourChange < 0 && drawColourChange > -kObjectSelectMinDrawColourChange)
                drawColourChange = -kObjectSelectMinDrawColourChange;
            if (drawColourChange > 0 && drawColourChange < kObjectSelectMinDrawColourChange)
                drawColourChange = kObjectSelectMinDrawColourChange;


            m_ObjectSelectDrawColour += drawColourChange * DeltaTime * kObjectSelectDeselectDrawColourSpeed;

            if (m_ObjectSelectDrawColour < kObjectSelectDeselectColour)
                m_ObjectSelectDrawColour = kObjectSelectDeselectColour;
            if (m_ObjectSelectDrawColour > 1)
                m_ObjectSelectDrawColour = 1;
        }
        /// <summary>
        /// Draws the object panel and its items. The selected slot flies between HUD and cursor on
        /// m_SelectingObjectGetOutTimer, the last slot flies back on the put-back timer, and other
        /// slots rest in the panel.
        /// </summary>
        void DrawSelectingObject()
        {
            float DrawScale = 1;
            Vector2 hudStart = kAvailableObjectsHudPos;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Deferred,
                       SaveStateMode.None);

            spriteBatch.Draw(m_Sprites.Texture, hudStart, m_SelectObjectBGSprite, new Color(m_ObjectSelectDrawColour, m_ObjectSelectDrawColour, m_ObjectSelectDrawColour, 1), 0,
                new Vector2(0.5f * m_SelectObjectBGSprite.Width, 0.5f * m_SelectObjectBGSprite.Height), DrawScale, SpriteEffects.None, 0);

            spriteBatch.Draw(m_Sprites.Texture, hudStart + kAvailableObjectsButtonHudPos, m_ButtonSprites[2], Color.White);
                    
            float ButtonFade = (m_ObjectSelectDrawColour - kObjectSelectDeselectColour) / (1f - kObjectSelectDeselectColour);
            spriteBatch.Draw(m_Sprites.Texture, hudStart + kAvailableObjectsButtonHudPos, m_ButtonSpritesOn[2], new Color(1, 1, 1, ButtonFade));

            for (int i = 0; i < m_Level.AvailableObjects.Count && i < NewtonLevel.Level.kMaxObjectsAvailable; i++)
            {
                // Everything is drawn grey while another mode is active.
                if (i == m_CurrentlySelectedObject)
                {
                    if (m_Level.AvailableObjects[m_CurrentlySelectedObject] != null)
                    {
                        Color drawColour = Color.White;
                        if (m_CurrentPlayState != PlayState.SelectingObject)
                        {
                            drawColour = Color.Gray;
                        }
                        else if (!m_Level.CanPlaceObject(CursorPosInWorldSpace()) && m_SelectingObjectGetOutTimer == 0)
                        {
                            drawColour = new Color(1, 0.25f, 0.25f, 1);
                        }
                        // At timer 1 the sine gives 1 (item in the HUD). At 0 it gives 0 (item at
                        // the cursor), so LerpAmount measures how far the item still is from the
                        // cursor.
                        float LerpAmount = (float)Math.Sin(m_SelectingObjectGetOutTimer * 0.5f * Math.PI);

                        Vector2 startPos = hudStart;
                        startPos.X += (m_CurrentlySelectedObject - 1) * kObjectSelectSpacing;

                        Vector2 thePos = Vector2.Lerp(m_CursorPos, startPos, LerpAmount);

                        float rot = MathHelper.Lerp(m_ObjectRotation, 0, LerpAmount);

                        Rectangle theBox;
                        // The in-hand sprite is used for the whole trip, and the HUD sprite only
                        // when the item fully rests in its slot.
                        if (LerpAmount < 1)
                        {
                            theBox = m_Sprites.SourceRectangle(m_Level.ObjectTypes[m_Level.AvailableObjects[m_CurrentlySelectedObject].TypeID].GetInHandRenderName());
                        }
                        else
                        {
                            theBox = m_Sprites.SourceRectangle(m_Level.ObjectTypes[m_Level.AvailableObjects[m_CurrentlySelectedObject].TypeID].GetRenderName());
                        }

                        // Fits the sprite into a 64-pixel box with its aspect kept. Example: a
                        // 128x64 sprite gives min(0.5, 1) = 0.5.
                        float ScaleX = kObjectSelectObjectSize / theBox.Width;
                        float ScaleY = kObjectSelectObjectSize / theBox.Height;

                        float Scale = 1;
                        if (ScaleX < ScaleY)
                        {
                            Scale = ScaleX;
                        }
                        else
                        {
                            Scale = ScaleY;
                        }

                        // Blends from world size at the cursor to the HUD fit size in the slot.
                        Scale = MathHelper.Lerp(10f * m_DrawScale / kObjectUnitSize, Scale, LerpAmount);

                        spriteBatch.Draw(m_Sprites.Texture, thePos, theBox,
                            drawColour, rot,
                            new Vector2(0.5f * theBox.Width, 0.5f * theBox.Height),
                            Scale, SpriteEffects.None, 0);
                    }
                }
                else if (i == m_LastSelectedObject)
                {
                    if (m_Level.AvailableObjects[m_LastSelectedObject] != null)
                    {
                        Color drawColour = Color.White;
                        if (m_CurrentPlayState != PlayState.SelectingObject)
                        {
                            drawColour = Color.Gray;
                        }
                        // The put-back timer falls from 1 to 0, so this item starts at the cursor
                        // and ends in its slot.
                        float LerpAmount = (float)Math.Sin(m_SelectingObjectPutBackTimer * 0.5f * Math.PI);

                        Vector2 startPos = hudStart;
                        startPos.X += (m_LastSelectedObject - 1) * kObjectSelectSpacing;

                        Vector2 thePos = Vector2.Lerp(startPos, m_CursorPos, LerpAmount);

                        float rot = MathHelper.Lerp(0, m_ObjectRotation, LerpAmount);

                        Rectangle theBox;
                        if (LerpAmount > 0)
                        {
                            theBox = m_Sprites.SourceRectangle(m_Level.ObjectTypes[m_Level.AvailableObjects[m_LastSelectedObject].TypeID].GetInHandRenderName());
                        }
                        else
                        {
                            theBox = m_Sprites.SourceRectangle(m_Level.ObjectTypes[m_Level.AvailableObjects[m_LastSelectedObject].TypeID].GetRenderName());
                        }

                        float ScaleX = kObjectSelectObjectSize / theBox.Width;
                        float ScaleY = kObjectSelectObjectSize / theBox.Height;

                        float Scale = 1;
                        if (ScaleX < ScaleY)
                        {
                            Scale = ScaleX;
                        }
                        else
                        {
                            Scale = ScaleY;
                        }

                        Scale = MathHelper.Lerp(Scale, 10f * m_DrawScale / kObjectUnitSize, LerpAmount);

                        spriteBatch.Draw(m_Sprites.Texture, thePos, theBox,
                            drawColour, rot,
                            new Vector2(0.5f * theBox.Width, 0.5f * theBox.Height),
                            Scale, SpriteEffects.None, 0);
                    }
                }
                else
                {
                    Level.InventoryItem Item = m_Level.AvailableObjects[i];
                    if (Item != null)
                    {
                        float DrawOffset = (i - 1) * kObjectSelectSpacing;

                        float BackboardAlpha = 1;
                        Color drawColour = Color.White;
                        if (m_CurrentPlayState != PlayState.SelectingObject)
                        {
                            drawColour = Color.Gray;
                        }

                        DrawOffset *= DrawScale;

                        Rectangle theBox = m_Sprites.SourceRectangle(m_Level.ObjectTypes[Item.TypeID].GetRenderName());

                        float ScaleX = kObjectSelectObjectSize / theBox.Width;
                        float ScaleY = kObjectSelectObjectSize / theBox.Height;

                        float Scale = 1;
                        if (ScaleX < ScaleY)
                        {
                            Scale = ScaleX;
                        }
                        else
                        {
                            Scale = ScaleY;
                        }

                        // Resting items are drawn into a rectangle centred on their slot, tinted
                        // with the panel shade.
                        Rectangle objectHudAABB = new Rectangle(
                            (int)(hudStart.X - 0.5f * theBox.Width * Scale + DrawOffset), 
                            (int)(hudStart.Y - 0.5f * theBox.Height * Scale),
                            (int)(theBox.Width * Scale),
                            (int)(theBox.Height * Scale)
                        );

                        spriteBatch.Draw(m_Sprites.Texture, objectHudAABB, theBox,
                            new Color(m_ObjectSelectDrawColour, m_ObjectSelectDrawColour, m_ObjectSelectDrawColour, BackboardAlpha));
                    }
                }
            }

            spriteBatch.End();
        }
        /// <summary>
        /// Places the held object at the cursor like a plain A placement, but without the
        /// CanPlaceObject and suspend-zone checks. It also removes the selected inventory slot and
        /// returns to Main.
        /// </summary>
        public void ForceCreateObject()
        {
            m_Level.CreateObject(m_ObjectTypeToPlace.TypeID, CursorPosInWorldSpace(), m_ObjectRotation);
            m_SelectingObjectGetOutTimer = 1f;
            m_SelectingObjectPutBackTimer = 0;
            m_Level.RemoveAvailableObject(m_CurrentlySelectedObject);
            SetPlayState(PlayState.Main);
        }
        /// <summary>
        /// Splits the connector panel into two equal click boxes, left and right halves.
        /// </summary>
        void LoadSelectingConnectorContent(ContentManager Content)
        {
            m_SelectConnectorBGSprite = m_Sprites.SourceRectangle("Connect Select BG");

            Vector2 connectorHudSize = new Vector2(m_SelectConnectorBGSprite.Width, m_SelectConnectorBGSprite.Height);
            Vector2 connectorSectionSize = new Vector2(connectorHudSize.X * 0.5f, connectorHudSize.Y);

            for (int i = 0; i < NewtonLevel.Level.kMaxConnectorsAvailable; i++)
            {
                m_ConnectorHudAABB[i] = new Rectangle(
                    (int)(kAvailableConnectorsHudPos.X - 0.5f * connectorHudSize.X + i * connectorSectionSize.X),
                    (int)(kAvailableConnectorsHudPos.Y - 0.5f * connectorHudSize.Y),
                    (int)(connectorSectionSize.X),
                    (int)(connectorSectionSize.Y));
            }
        }
        /// <summary>
        /// Cursor feedback for SelectingConnector. The cursor turns half-transparent where nothing
        /// can be placed, and the connect cursor appears only over an object or block where placing
        /// is allowed.
        /// </summary>
        void UpdateSelectingConnectorCursor()
        {
            if (m_CurrentPlayState == PlayState.SelectingConnector)
            {
                // We want a hookey shaped cursor
                bool CanPlace = true;
                if (!m_Level.CanPlaceObject(CursorPosInWorldSpace()))
                {
                    // Set before the tutorial check, so a vetoed spot shows the "no" sprite at
                    // half alpha.
                    m_CursorInnerColour = new Color(1, 1, 1, 0.5f);
                    CanPlace = false;
                }

                if (m_TutorialPause != null && !m_TutorialPause.CanPlaceConnector(CursorPosInWorldSpace()))
                {
                    m_CursorInnerSpriteRect = m_CursorNoRect;
                    return;
                }

                GameLevelObject CursorObject = m_Level.CursorOverObject(CursorPosInWorldSpace());
                if (CursorObject != null)
                {
                    if (CanPlace)
                    {
                        m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                        m_CursorTooltip = kCursorTooltipConnectToObject;
                        return;
                    }
                }
                GameLevelBlock CursorBlock = m_Level.CursorOverBlock(CursorPosInWorldSpace());
                if (CursorBlock != null)
                {
                    if (CanPlace)
                    {
                        m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                        m_CursorTooltip = kCursorTooltipConnectToBlock;
                        return;
                    }
                }

                // The selected connector's sprite becomes the cursor only once it has finished
                // flying to the cursor. DrawSelectingConnector stops drawing that slot at the same
                // moment.
                if (m_SelectingConnectorGetOutTimer == 0)
                {
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[m_Level.AvailableConnectors[m_CurrentlySelectedConnector]].GetSelectorSpriteName());
                }
            }
        }
        /// <summary>
        /// Runs SelectingConnector: the same get-out and put-back animation as objects, B cycles
        /// slots, and A fixes the connector start on an object or block.
        /// </summary>
        void UpdateSelectingConnector(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.SelectingConnector)
            {
                if (m_SelectingConnectorGetOutTimer > 0)
                {
                    m_SelectingConnectorGetOutTimer -= DeltaTime * kConnectorGetOutSpeed;

                    if (m_SelectingConnectorGetOutTimer <= 0)
                    {
                        m_CanSelectNextConnector = true;
                        m_SelectingConnectorGetOutTimer = 0;
                    }
                }
                if (m_SelectingConnectorPutBackTimer > 0)
                {
                    m_SelectingConnectorPutBackTimer -= DeltaTime * kConnectorGetOutSpeed;

                    if (m_SelectingConnectorPutBackTimer <= 0)
                    {
                        m_SelectingConnectorPutBackTimer = 0;
                    }
                }
                if (inputState != null)
                {
                    PlayerIndex player;
                    if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player) && m_CanSelectNextConnector)
                    {
                        m_LastSelectedConnector = m_CurrentlySelectedConnector;
                        m_CurrentlySelectedConnector++;

                        // Wraps around the slot count, and wrapping to 0 returns to Main. Example
                        // with two connectors: B goes 0 to 1, then 1 to 0 and Main. With one
                        // connector the index stays 0, so B goes straight to Main with no
                        // animation.
                        m_CurrentlySelectedConnector %= m_Level.AvailableConnectors.Count;
                        if (m_CurrentlySelectedConnector == 0)
                        {
                            SetPlayState(PlayState.Main);
                        }

                        if (m_LastSelectedConnector != m_CurrentlySelectedConnector)
                        {
                            m_CanSelectNextConnector = false;
                            m_SelectingConnectorGetOutTimer = 1f;
                            m_SelectingConnectorPutBackTimer = 1f;
                        }
                    }
                    if (inputState.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player))
                    {
                        //Cancel
                        SetPlayState(PlayState.Main);
                        m_CurrentlySelectedConnector = 0;

                        m_CanSelectNextConnector = false;
                        m_SelectingConnectorGetOutTimer = 1f;
                        m_SelectingConnectorPutBackTimer = 1f;
                    }
                }
                if (m_Level.LevelFailed || m_Level.LevelCompleted)
                {
                    SetPlayState(PlayState.Main);
                    m_CurrentlySelectedConnector = 0;

                    m_CanSelectNextConnector = false;
                    m_SelectingConnectorGetOutTimer = 1f;
                    m_SelectingConnectorPutBackTimer = 1f;
                }
                if (inputState != null)
                {
                    PlayerIndex player;
                    // A connector starts only where objects could be placed. The state then jumps
                    // straight to PlacingConnectorEnd.
                    if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player)
                        && m_Level.CanPlaceObject(CursorPosInWorldSpace()))
                    {
                        // We're going to start a connection here so we want to check if we're over something suitable
                        m_ConnectorStartAttachedObject = m_Level.CursorOverObject(CursorPosInWorldSpace());
                        m_ConnectorStartAttachedBlock = m_Level.CursorOverBlock(CursorPosInWorldSpace());
                        // If both an object and a block are under the cursor, the object wins
                        // because it is tested first when the local start is taken.
                        if (m_ConnectorStartAttachedObject != null
                            || m_ConnectorStartAttachedBlock != null)
                        {
                            // We're Good

                            // Remember the connector we want to use
                            m_ConnectorTypeToPlace = m_Level.AvailableConnectors[m_CurrentlySelectedConnector];

                            if (m_ConnectorStartAttachedObject != null)
                            {
                                m_LocalConnectorStart = m_ConnectorStartAttachedObject.PhysicsBody.GetLocalPosition(CursorPosInWorldSpace());
                            }
                            else
                            {
                                m_LocalConnectorStart = m_ConnectorStartAttachedBlock.PhysicsBody.GetLocalPosition(CursorPosInWorldSpace());
                            }
                            m_ConnectorStartPos = CursorPosInWorldSpace();
                            SetPlayState(PlayState.PlacingConnectorEnd);
                        }
                    }
                    if(inputState.IsNewButtonPress(Buttons.X, ControllingPlayer, out player))
                    {
                        SetPlayState(PlayState.SelectingObject);
                    }
                    if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                    {
                        if (m_Level.HasLanvaVikCharged())
                        {
                            SetPlayState(PlayState.ThrowingLanvaVik);
                        }
                    }
                }
            }
            else
            {
                if (m_SelectingConnectorGetOutTimer < 1)
                {
                    m_SelectingConnectorGetOutTimer += DeltaTime * kConnectorGetOutSpeed;

                    if (m_SelectingConnectorGetOutTimer >= 1)
                    {
                        m_SelectingConnectorGetOutTimer = 1;
                    }
                }
                if (m_SelectingConnectorPutBackTimer > 0)
                {
                    m_SelectingConnectorPutBackTimer -= DeltaTime * kConnectorGetOutSpeed;

                    if (m_SelectingConnectorPutBackTimer <= 0)
                    {
                        m_SelectingConnectorPutBackTimer = 0;
                    }
                }
            }
            float delta = m_CurrentlySelectedConnector - m_CurrentlyViewedConnector;
            if (delta != 0)
            {
                if (delta > -kObjectSelectMinScrollSpeed && delta < 0)
                {
                    delta = -kObjectSelectMinScrollSpeed;
                }
                if (delta < kObjectSelectMinScrollSpeed && delta > 0)
                {
                    delta = kObjectSelectMinScrollSpeed;
                }
            }
            m_CurrentlyViewedConnector += DeltaTime * delta * kObjectSelectScrollSpeed;
            float oldDelta = delta;
            delta = m_CurrentlySelectedConnector - m_CurrentlyViewedConnector;
            if (oldDelta < 0 && delta > 0
                || oldDelta > 0 && delta < 0)
            {
                m_CurrentlyViewedConnector = m_CurrentlySelectedConnector;
            }

            float target = kConnectorSelectDeselectColour;
            if (m_CurrentPlayState == PlayState.SelectingConnector)
            {
                target = 1;
            }
            float drawColourChange = target - m_ConnectorSelectDrawColour;

            if (drawColourChange < 0 && drawColourChange > -kConnectorSelectMinDrawColourChange)
                drawColourChange = -kConnectorSelectMinDrawColourChange;
            if (drawColourChange > 0 && drawColourChange < kConnectorSelectMinDrawColourChange)
                drawColourChange = kConnectorSelectMinDrawColourChange;


            m_ConnectorSelectDrawColour += drawColourChange * DeltaTime * kConnectorSelectDeselectDrawColourSpeed;

            if (m_ConnectorSelectDrawColour < kConnectorSelectDeselectColour)
                m_ConnectorSelectDrawColour = kConnectorSelectDeselectColour;
            if (m_ConnectorSelectDrawColour > 1)
                m_ConnectorSelectDrawColour = 1;
        }
        /// <summary>
        /// Draws the connector panel, its slot sprites and name tags. A slot value of -1 means an
        /// empty slot, which draws nothing.
        /// </summary>
        void DrawSelectingConnector()
        {
            float DrawScale = 1;
            Vector2 hudStart = kAvailableConnectorsHudPos;

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Deferred,
                       SaveStateMode.None);

            spriteBatch.Draw(m_Sprites.Texture, hudStart, m_SelectConnectorBGSprite, new Color(m_ConnectorSelectDrawColour, m_ConnectorSelectDrawColour, m_ConnectorSelectDrawColour, 1), 0,
                new Vector2(0.5f * m_SelectConnectorBGSprite.Width, 0.5f * m_SelectConnectorBGSprite.Height), DrawScale, SpriteEffects.None, 0);

            spriteBatch.Draw(m_Sprites.Texture, hudStart + kAvailableConnectorButtonHudPos, m_ButtonSprites[1], Color.White);

            float ButtonFade = (m_ConnectorSelectDrawColour - kConnectorSelectDeselectColour) / (1f - kConnectorSelectDeselectColour);
            spriteBatch.Draw(m_Sprites.Texture, hudStart + kAvailableConnectorButtonHudPos, m_ButtonSpritesOn[1], new Color(1, 1, 1, ButtonFade));

            for (int i = 0; i < m_Level.AvailableConnectors.Count && i < NewtonLevel.Level.kMaxObjectsAvailable; i++)
            {
                bool DrawNameTag = true;
                int ConnectorID = m_Level.AvailableConnectors[i];
                if (i == m_CurrentlySelectedConnector)
                {
                    if (m_Level.AvailableConnectors[m_CurrentlySelectedConnector] != -1)
                    {
                        // At timer 0 the connector is at the cursor and is drawn as the cursor
                        // sprite instead, so it is skipped here.
                        if (m_SelectingConnectorGetOutTimer > 0)
                        {
                            Color drawColour = Color.White;
                            if (m_CurrentPlayState != PlayState.SelectingConnector)
                            {
                                drawColour = Color.Gray;
                            }
                            float LerpAmount = (float)Math.Sin(m_SelectingConnectorGetOutTimer * 0.5f * Math.PI);

                            Vector2 startPos = hudStart;
                            startPos.X += (m_CurrentlySelectedConnector - 0.5f) * kConnectorSelectSpacing;

                            Vector2 thePos = Vector2.Lerp(m_CursorPos, startPos, LerpAmount);

                            Rectangle theBox = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[m_Level.AvailableConnectors[m_CurrentlySelectedConnector]].GetSelectorSpriteName());

                            spriteBatch.Draw(m_Sprites.Texture, thePos, theBox,
                                drawColour, 0,
                                new Vector2(0.5f * theBox.Width, 0.5f * theBox.Height),
                                1f, SpriteEffects.None, 0);

                            // The name tag shows only while the item rests in its slot, where the
                            // sine gives exactly 1 at timer 1.
                            if (LerpAmount != 1)
                            {
                                DrawNameTag = false;
                            }
                        }
                        else
                        {
                            DrawNameTag = false; 
                        }
                    }
                }
                else if (i == m_LastSelectedConnector)
                {
                    if (m_Level.AvailableConnectors[m_LastSelectedConnector] != -1)
                    {
                        Color drawColour = Color.White;
                        if (m_CurrentPlayState != PlayState.SelectingConnector)
                        {
                            drawColour = Color.Gray;
                        }
                        float LerpAmount = (float)Math.Sin(m_SelectingConnectorPutBackTimer * 0.5f * Math.PI);

                        Vector2 startPos = hudStart;
                        startPos.X += (m_LastSelectedConnector - 0.5f) * kConnectorSelectSpacing;

                        Vector2 thePos = Vector2.Lerp(startPos, m_CursorPos, LerpAmount);

                        Rectangle theBox = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[m_Level.AvailableConnectors[m_LastSelectedConnector]].GetSelectorSpriteName());

                        spriteBatch.Draw(m_Sprites.Texture, thePos, theBox,
                            drawColour, 0,
                            new Vector2(0.5f * theBox.Width, 0.5f * theBox.Height),
                        1f, SpriteEffects.None, 0);

                        // The returning item shows its tag again only when the put-back timer has
                        // reached 0.
                        if (LerpAmount != 0)
                        {
                            DrawNameTag = false; 
                        }
                    }
                    else
                    {
                        DrawNameTag = false; 
                    }
                }
                else if(ConnectorID != -1)
                {
                    float DrawOffset = (i - 0.5f) * kConnectorSelectSpacing;

                    float BackboardAlpha = 1;
                    Color drawColour = Color.White;
                    if (m_CurrentPlayState != PlayState.SelectingConnector)
                    {
                        drawColour = Color.Gray;
                    }

                    DrawOffset *= DrawScale;

                    Rectangle theBox = m_Sprites.SourceRectangle(m_Level.ConnectorTypes[ConnectorID].GetSelectorSpriteName());

                    float ScaleX = 1f;
                    float ScaleY = 1f;

                    float Scale = 1;
                    if (ScaleX < ScaleY)
                    {
                        Scale = ScaleX;
                    }
                    else
                    {
                        Scale = ScaleY;
                    }

                    Rectangle connectorHudAABB = new Rectangle(
                        (int)(hudStart.X - 0.5f * theBox.Width * Scale + DrawOffset), 
                        (int)(hudStart.Y - 0.5f * theBox.Height * Scale),
                        (int)(theBox.Width * Scale),
                        (int)(theBox.Height * Scale)
                    );

                    spriteBatch.Draw(m_Sprites.Texture, connectorHudAABB, theBox,
                        new Color(m_ConnectorSelectDrawColour, m_ConnectorSelectDrawColour, m_ConnectorSelectDrawColour, BackboardAlpha));
                }
                if (ConnectorID != -1)
                {
                    if (DrawNameTag)
                    {
                        Vector2 nameTag = hudStart;
                        nameTag.X += (i - 0.5f) * kConnectorSelectSpacing;
                        nameTag += kConnectorNameOffset;

                        string connectorName = m_Level.ConnectorTypes[ConnectorID].GetNameForHUD();

                        // Half the measured size is used as the origin, so the name is centred on
                        // its tag position.
                        Vector2 connectorNameSize = 0.5f * m_HudFont.MeasureString(connectorName);

                        //Shadow
                        spriteBatch.DrawString(m_HudFont, connectorName,
                            nameTag + new Vector2(1, 1), 
                            kConnectorNameColourHighlight, 0, connectorNameSize, kConnectorNameScale, SpriteEffects.None, 0);

                        //Colour text
                        spriteBatch.DrawString(m_HudFont, connectorName,
                            nameTag,
                            kConnectorNameColour, 0, connectorNameSize, kConnectorNameScale, SpriteEffects.None, 0);
                    }
                }
            }


            spriteBatch.End();
        }
        /// <summary>
        /// Starts a connector on the given block as if A had been pressed in SelectingConnector,
        /// without the placement checks. The start object is cleared so that
        /// UpdatePlacingConnectorEnd follows the block.
        /// </summary>
        public void ForceStartConnector(GameLevelBlock StartBlock)
        {
            m_ConnectorStartAttachedObject = null;
            m_ConnectorStartAttachedBlock = StartBlock;
            
            // Remember the connector we want to use
            m_ConnectorTypeToPlace = m_Level.AvailableConnectors[m_CurrentlySelectedConnector];

            m_LocalConnectorStart = m_ConnectorStartAttachedBlock.PhysicsBody.GetLocalPosition(CursorPosInWorldSpace());
            m_ConnectorStartPos = CursorPosInWorldSpace();
            SetPlayState(PlayState.PlacingConnectorEnd);
        }
        /// <summary>
        /// Object version of the forced start. The start block is cleared so that the object's body
        /// is the one followed.
        /// </summary>
        public void ForceStartConnector(GameLevelObject StartObject)
        {
            m_ConnectorStartAttachedObject = StartObject;
            m_ConnectorStartAttachedBlock = null;

            // Remember the connector we want to use
            m_ConnectorTypeToPlace = m_Level.AvailableConnectors[m_CurrentlySelectedConnector];

            m_LocalConnectorStart = m_ConnectorStartAttachedObject.PhysicsBody.GetLocalPosition(CursorPosInWorldSpace());
            m_ConnectorStartPos = CursorPosInWorldSpace();
            SetPlayState(PlayState.PlacingConnectorEnd);
        }
        /// <summary>
        /// Finishes the connector like A in PlacingConnectorEnd, but without the minimum-length and
        /// block-to-block checks.
        /// </summary>
        public void ForceEndConnector()
        {
            m_DraggingConnector = m_Level.CreateConnector(m_ConnectorTypeToPlace, m_ConnectorStartPos, CursorPosInWorldSpace(), 0);

            if (m_DraggingConnector.Path.ConnectedBody2 != null)
            {
                // Connected both ways, we're good
                if (m_DraggingConnector.Path.ConnectedBody1 != null)
                {
                    m_DraggingConnector.Activate();
                }

                SetPlayState(PlayState.Main);
            }
            else if (m_ConnectorStartAttachedBlock != null)
            {
                // Started on a block which we assume is static
                if (m_DraggingConnector.Path.ConnectedBody1 != null)
                {
                    m_DraggingConnector.Activate();
                }

                SetPlayState(PlayState.Main);
            }
            else
            {
                //Go to dragging the connector
                SetPlayState(PlayState.DraggingConnector);
            }
        }

        /// <summary>
        /// Main mode input: X, B and Y open the other modes, and the blaster fires only inside the
        /// freshness zone. All input is ignored once the level has ended.
        /// </summary>
        void UpdateMainScreen(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.Main)
            {
                if (m_Level.LevelFailed || m_Level.LevelCompleted)
                {
                    return;
                }
                if (inputState != null)
                {
                    PlayerIndex player;
                    if (inputState.IsNewButtonPress(Buttons.X, ControllingPlayer, out player))
                    {
                        // Select an object
                        SetPlayState(PlayState.SelectingObject);
                    }
                    if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                    {
                        // Select a connector
                        SetPlayState(PlayState.SelectingConnector);
                    }
                    if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                    {
                        if (m_Level.HasLanvaVikCharged())
                        {
                            // Power Up
                            SetPlayState(PlayState.ThrowingLanvaVik);
                        }
                    }
                    if (inputState.KineticBlasterFired(ControllingPlayer))
                    {
                        Vector2 CursorPos = CursorPosInWorldSpace();
                        if (m_Level.IsInFreshnessZone(CursorPos))
                        {
                            // Fire blaster as far as points available
                            if (m_Level.FireKineticBlaster(CursorPos))
                            {
                                PlayActivateAnim();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Main mode cursor: inside the freshness zone an object shows a push cursor, and otherwise
        /// a connector shows a snap cursor. Outside the zone the default cursor stays.
        /// </summary>
        void UpdateMainScreenCursor()
        {
            if (m_CurrentPlayState == PlayState.Main)
            {
                if (m_Level.LevelFailed || m_Level.LevelCompleted)
                {
                    return;
                }
                if (m_Level.IsInFreshnessZone(CursorPosInWorldSpace()))
                {
                    GameLevelObject CursorObject = m_Level.CursorOverObject(CursorPosInWorldSpace());

                    // A tutorial veto clears the object, so the code below neither shows a push
                    // cursor nor falls through to the connector check.
                    if (m_TutorialPause != null && CursorObject != null && !m_TutorialPause.CanActivateObject(CursorObject))
                    {
                        CursorObject = null;
                        m_CursorInnerSpriteRect = m_CursorNoRect;
                    }

                    if (CursorObject != null)
                    {
                        // We want to push this object so show a good cursor
                        if (CursorObject.PhysicsBody.Position.X < m_Level.kKineticBlasterFirePosition.X)
                        {
                            m_CursorInnerSpriteRect = m_Sprites.SourceRectangle(CursorObject.PushCursorNameLeft);
                            m_CursorTooltip = kCursorTooltipPushObject;
                        }
                        else
                        {
                            m_CursorInnerSpriteRect = m_Sprites.SourceRectangle(CursorObject.PushCursorName);
                            m_CursorTooltip = kCursorTooltipPushObject;
                        }
                        // Bomb and spring objects keep the push sprite but change the tooltip.
                        if (CursorObject.DestroyedType == Object_Definitions.Objects.Object.DestroyedType.Bomb)
                        {
                            // Bomb
                            m_CursorTooltip = kCursorTooltipExplodeBomb;
                        }
                        if (CursorObject.DestroyedType == Object_Definitions.Objects.Object.DestroyedType.Spring)
                        {
                            // Catapult
                            m_CursorTooltip = kCursorTooltipActivateSpring;
                        }
                    }
                    else
                    {
                        GameLevelConnector CursorConnector = m_Level.CursorOverConnector(CursorPosInWorldSpace());

                        if (m_TutorialPause != null && CursorConnector != null && !m_TutorialPause.CanActivateConnector(CursorConnector))
                        {
                            CursorConnector = null;
                            m_CursorInnerSpriteRect = m_CursorNoRect;
                        }

                        if (CursorConnector != null)
                        {
                            // We want to snap this connector so show a good cursor
                            m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Snap");
                            m_CursorTooltip = kCursorTooltipSnapConnector;
                        }
                    }
                }
            }
        }
        void DrawMainScreen()
        {
        }

        public GameLevelConnector DraggingConnector
        {
            get { return m_DraggingConnector; }
        }
        /// <summary>
        /// Runs DraggingConnector: moves the pinned handle toward the cursor, and on a finishing
        /// button connects the free end, counts an attack and leaves the mode.
        /// </summary>
        void UpdateDraggingConnector(float DeltaTime, InputState inputState)
        {
            if (m_CurrentPlayState == PlayState.DraggingConnector)
            {
                // After this cleanup m_DraggingConnectorCursorBody is null, so the handle step
                // below is skipped this frame.
                if (m_DraggingConnector != null && m_DraggingConnector.Snapped)
                {
                    // The connector broke while dragging
                    CleanupDraggingConnectorBody();
                    m_DraggingConnector = null;
                    SetPlayState(PlayState.SelectingConnector);
                }

                PlayerIndex player;
                bool bFinishedConnector = false;
                // Several finishing buttons in one frame: the last one checked decides the next
                // state, and X is checked last.
                PlayState newPlayState = PlayState.Main;
                if (inputState != null)
                {
                    if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player))
                    {
                        bFinishedConnector = true;
                        newPlayState = PlayState.Main;
                    }
                    if (inputState.IsNewButtonPress(Buttons.B, ControllingPlayer, out player))
                    {
                        bFinishedConnector = true;
                        newPlayState = PlayState.SelectingConnector;
                    }
                    if (inputState.IsNewButtonPress(Buttons.LeftShoulder, ControllingPlayer, out player))
                    {
                        bFinishedConnector = true;
                        newPlayState = PlayState.Main;
                    }
                    if (m_Level.LevelFailed || m_Level.LevelCompleted)
                    {
                        bFinishedConnector = true;
                        newPlayState = PlayState.Main;
                    }
                    if (inputState.IsNewButtonPress(Buttons.Y, ControllingPlayer, out player))
                    {
                        if (m_Level.HasLanvaVikCharged())
                        {
                            //Start lanvavik
                            bFinishedConnector = true;
                            newPlayState = PlayState.ThrowingLanvaVik;
                        }
                    }
                    if (inputState.IsNewButtonPress(Buttons.X, ControllingPlayer, out player))
                    {
                        bFinishedConnector = true;
                        newPlayState = PlayState.SelectingObject;
                    }
                }
                if (bFinishedConnector)
                {
                    // The free end is the path's last body. An object under it is tried first
                    // (excluding the start body), then a block.
                    if (m_DraggingConnector != null
                        && m_DraggingConnector.Path.ConnectedBody2 == null)
                    {
                        GameLevelObject CursorObject = m_Level.CursorOverObject(m_DraggingConnector.Path.Bodies[
                            m_DraggingConnector.Path.Bodies.Count - 1].Position, m_DraggingConnector.Path.ConnectedBody1);
                        if (CursorObject != null)
                        {
                            // Connect the free end to the object
                            m_DraggingConnector.ConnectBody2(CursorObject);
                            m_Level.CreateConnectEffect(m_DraggingConnector.Path.Bodies[m_DraggingConnector.Path.Bodies.Count - 1].Position);
                            m_Level.PlaySound(SoundType.ConnectorJoin);
                        }
                        else{
                            GameLevelBlock CursorBlock = m_Level.CursorOverBlock(m_DraggingConnector.Path.Bodies[
                                m_DraggingConnector.Path.Bodies.Count - 1].Position);
                            if (CursorBlock != null)
                            {
                                m_DraggingConnector.ConnectBody2(CursorBlock);
                                m_Level.CreateConnectEffect(m_DraggingConnector.Path.Bodies[m_DraggingConnector.Path.Bodies.Count - 1].Position);
                                m_Level.PlaySound(SoundType.ConnectorJoin);
                            }
                        }
                    }
                    // A start body moving faster than kSpeedForAttack when the drag ends counts as
                    // an attack.
                    if (m_DraggingConnector != null && m_DraggingConnector.Path.ConnectedBody1 != null
                        && m_DraggingConnector.Path.ConnectedBody1.LinearVelocity.Length() > kSpeedForAttack)
                    {
                        m_Level.AddAttack();
                    }
                    CleanupDraggingConnectorBody();
                    // The cleanup above has already run. SetPlayState sees m_DraggingConnector
                    // still set and runs the cleanup once more before clearing the field.
                    SetPlayState(newPlayState);
                }
                if (m_DraggingConnectorCursorBody != null)
                {
                    Vector2 CentrePoint = m_DraggingConnectorCentrePoint;
                    float fDragDistance = m_DraggingConnectorMaxDragDistance;

                    Vector2 HandlePos = CursorPosInWorldSpace();
                    Vector2 Offset = HandlePos - CentrePoint;
                    // Clamps the handle to a circle of radius fDragDistance around the centre
                    // point. Example: centre (0,0), radius 30, cursor (40,30) at distance 50 gives
                    // the handle (24,18).
                    if (Offset.Length() > fDragDistance)
                    {
                        Offset.Normalize();
                        Offset *= fDragDistance;
                        HandlePos = CentrePoint + Offset;
                    }
                    m_DraggingConnectorCursorBody.Position = HandlePos;

                    // Dragging the handle out of the freshness zone snaps the connector, except
                    // during tutorials.
                    if (!m_Level.IsInFreshnessZone(m_DraggingConnectorCursorBody.Position)
                        && m_TutorialPause == null)
                    {
                        m_DraggingConnector.Snap();
                    }
                }
            }
        }
        /// <summary>
        /// Ends a drag: activates the connector if it is fully attached or its start is a level
        /// object, clears the dragged flag and snaps an over-stretched loose connector. It also
        /// returns the handle body to dynamic. A null connector leaves only the handle reset to do.
        /// </summary>
        void CleanupDraggingConnectorBody()
        {
            if(m_DraggingConnector != null)
            {
                if (m_DraggingConnector.Path.ConnectedBody2 != null)
                {
                    m_DraggingConnector.Activate();
                }
                else if(m_DraggingConnector.Path.ConnectedBody1 != null)
                {
                    // A body's Tag holds its list of geoms, and the first geom's Tag identifies
                    // the level object. This is how a start on an object is told from a start on a
                    // block.
                    List<Geom>Geoms = m_DraggingConnector.Path.ConnectedBody1.Tag as List<Geom>;
                    if(Geoms != null)
                    {
                        GameLevelObject LevelObject = Geoms[0].Tag as GameLevelObject;
                        if(LevelObject != null)
                        {
                            m_DraggingConnector.Activate();
                        }
                    }
                }

                for(int i = 0; i < 2; ++i)
                {
                    if (m_DraggingConnector.Path.ConnectedBody1 != null)
                    {
                        List<Geom> Geoms = m_DraggingConnector.Path.ConnectedBody1.Tag as List<Geom>;
                        if (Geoms != null)
                        {
                            GameLevelObject LevelObject = Geoms[0].Tag as GameLevelObject;
                            if (LevelObject != null)
                            {
                                LevelObject.SetDragged(false);
                            }
                        }
                    }
                }

                // Only a connector with a loose end is tested for stretch. The distance between
                // its first and last path bodies is compared with the rest length times the snap
                // factor.
                if (m_DraggingConnector.Path.ConnectedBody1 == null
                    || m_DraggingConnector.Path.ConnectedBody2 == null)
                {
                    float fStretchAmount = kUnattachedRopeSnapLength;
                    if (m_DraggingConnector.IsElastic)
                    {
                        fStretchAmount = kUnattachedElasticSnapLength;
                    }
                    float Dist = Vector2.Distance(m_DraggingConnector.Path.Bodies[0].Position, m_DraggingConnector.Path.Bodies[m_DraggingConnector.Path.Bodies.Count - 1].Position);
                    if (m_DraggingConnector.RestLength * fStretchAmount < Dist
                        && m_TutorialPause == null)
                    {
                            m_DraggingConnector.Snap();
                    }
                }
            }
            if (m_DraggingConnectorCursorBody != null)
            {
                // Unpins the handle made static in SetPlayState and forgets it, so a later cleanup
                // call skips this step.
                m_DraggingConnectorCursorBody.IsStatic = false;
                m_DraggingConnectorCursorBody = null;
            }
        }
        /// <summary>
        /// Cursor feedback while dragging. The check looks at the path's last body, not at the
        /// cursor, because the handle may be held back by the drag radius.
        /// </summary>
        void UpdateDraggingConnectorCursor()
        {
            if (m_CurrentPlayState == PlayState.DraggingConnector)
            {
                if (m_TutorialPause != null && !m_TutorialPause.CanPlaceConnector(CursorPosInWorldSpace()))
                {
                    m_CursorInnerSpriteRect = m_CursorNoRect;
                    return;
                }
                if (m_DraggingConnector != null)
                {
                    if (m_Level.CursorOverObject(m_DraggingConnector.Path.Bodies[
                        m_DraggingConnector.Path.Bodies.Count - 1].Position) != null)
                    {
                        // We will be hanging from the object so we should show a good cursor here
                        m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                        m_CursorTooltip = kCursorTooltipConnectToObject;
                        return;
                    }
                    else if (m_Level.CursorOverBlock(m_DraggingConnector.Path.Bodies[
                        m_DraggingConnector.Path.Bodies.Count - 1].Position) != null)
                    {
                        // We will be hanging from the block so we should show a good cursor here
                        m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Connect");
                        m_CursorTooltip = kCursorTooltipConnectToBlock;
                        return;
                    }
                    else
                    {
                        m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor_Pull");
                        m_CursorTooltip = kCursorTooltipReleaseConnector;
                    }
                }
            }
        }
        void DrawDraggingConnector()
        {
        }

        /// <summary>
        /// Ends the drag like A in DraggingConnector: connects the free end if it lies over an
        /// object or block, counts an attack and returns to Main.
        /// </summary>
        public void ForceEndDraggingConnector()
        {
            if (m_DraggingConnector != null && m_DraggingConnector.Path.ConnectedBody2 == null)
            {
                GameLevelObject CursorObject = m_Level.CursorOverObject(m_DraggingConnector.Path.Bodies[
                    m_DraggingConnector.Path.Bodies.Count - 1].Position, m_DraggingConnector.Path.ConnectedBody1);
                if (CursorObject != null)
                {
                    m_DraggingConnector.ConnectBody2(CursorObject);
                    m_Level.CreateConnectEffect(m_DraggingConnector.Path.Bodies[m_DraggingConnector.Path.Bodies.Count - 1].Position);
                    m_Level.PlaySound(SoundType.ConnectorJoin);
                }
                else
                {
                    GameLevelBlock CursorBlock = m_Level.CursorOverBlock(m_DraggingConnector.Path.Bodies[
                        m_DraggingConnector.Path.Bodies.Count - 1].Position);
                    if (CursorBlock != null)
                    {
                        m_DraggingConnector.ConnectBody2(CursorBlock);
                        m_Level.CreateConnectEffect(m_DraggingConnector.Path.Bodies[m_DraggingConnector.Path.Bodies.Count - 1].Position);
                        m_Level.PlaySound(SoundType.ConnectorJoin);
                    }
                }
            }
            if (m_DraggingConnector != null && m_DraggingConnector.Path.ConnectedBody1 != null
                && m_DraggingConnector.Path.ConnectedBody1.LinearVelocity.Length() > kSpeedForAttack)
            {
                m_Level.AddAttack();
            }
            CleanupDraggingConnectorBody();
            SetPlayState(PlayState.Main);
        }
        
        /// <summary>
        /// Tooltip text scale and pixel padding, plus the gap between the button icon and the text.
        /// </summary>
        private const float kTooltipScale = 0.75f;
        private const float kTooltipPadding = 2f;
        private const float kTooltipSpace = 4f;

        /// <summary>
        /// Loads everything for the level in dependency order and reports progress through
        /// ScreenManager.LoadingPercent. The sprite sheet comes first because the Load*Content
        /// helpers read it, and the Level must exist before LoadThrowingLanvaVikContent reads its
        /// bottle sprite name.
        /// </summary>
        public override void LoadContent()
        {
            m_BlankTexture = ((NewtonGame)this.ScreenManager.Game).Content.Load<Texture2D>("Sprites\\WhiteSquare");
            m_ScreenSize = new Vector2(ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth, ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight);

            if (content == null)
            {
                // Created once and kept, so a second LoadContent reuses the same manager.
                content = new ContentManager(((NewtonGame)this.ScreenManager.Game).Services, ".\\Content\\");
            }

            ScreenManager.LoadingPercent = 0.05f;

            m_Sprites = content.Load<SpriteSheet>("Sprites\\ObjectSprites");

            ScreenManager.LoadingPercent = 0.15f;

            m_CursorSpriteRect = m_Sprites.SourceRectangle("Cursor_Surround");
            m_CursorNoRect = m_Sprites.SourceRectangle("Cursor_No");

            LoadSelectingObjectContent(content);

            ScreenManager.LoadingPercent = 0.2f;

            LoadSelectingConnectorContent(content);

            ScreenManager.LoadingPercent = 0.25f;

            m_Level = new Level();

            // Callbacks are hooked before Level.Load, so they are in place for anything the load
            // triggers.
            m_Level.OnSoundPlayed += new Level.SoundCallback(PlaySound);

            m_Level.DrawScientists = new Level.ScientistDraw(DrawScientists);

            m_Level.DrawTutorialHighlights += new Level.TutorialHighlightDraw(DrawTutorialHighlights);

            // Level.Load reports its own 0..1 progress through LevelUpdateLoadingPercent, which
            // maps it into 0.25..0.55.
            m_Level.Load(m_LevelName, content, ScreenManager.GraphicsDevice, (Level.LevelType)m_Location, m_LevelIndex, LevelUpdateLoadingPercent);
            // Location 0, level 1 with tutorials on: a tree item is put into slot 0, ahead of the
            // loaded inventory.
            if (m_Location == 0
                && m_LevelIndex == 1
                && ((NewtonGame)this.ScreenManager.Game).TutorialsEnabled)
            {
                NewtonLevel.Level.InventoryItem TutorialTree = new Level.InventoryItem();
                TutorialTree.IsInfinite = false;
                TutorialTree.TypeID = Object_Definitions.ObjectDefinition.HashString("Block_Treecross1");
                m_Level.AvailableObjects.Insert(0, TutorialTree);
            }

            ScreenManager.LoadingPercent = 0.55f;

            // The location picks the background. Other location values leave m_BGTexture unset.
            switch ((Level.LevelType)m_Location)
            {
                case Level.LevelType.Denali:
                    m_BGTexture = content.Load<Texture2D>("Sprites\\BG_Denali");
                    break;
                case Level.LevelType.FIGI:
                    m_BGTexture = content.Load<Texture2D>("Sprites\\BG_FIGI");
                    break;
                case Level.LevelType.Matterhorn:
                    m_BGTexture = content.Load<Texture2D>("Sprites\\BG_Matterhorn");
                    break;
                case Level.LevelType.Cyprus:
                    m_BGTexture = content.Load<Texture2D>("Sprites\\BG_Cyprus");
                    break;
            }

            LoadThrowingLanvaVikContent(content);

            ScreenManager.LoadingPercent = 0.6f;

            m_ScientistModel = new SkinnedModel.SkinnedModel(content.Load<Model>("Models\\Dr_Scientist"));
            m_ScientistModel.PlayAnim("Idle");
            // Start positions in world units. The lanvavik powerup boxes are measured from these
            // translations.
            m_ScientistModel.WorldPosition = Matrix.CreateTranslation(27.5f, 10f, 0f);

            // Animation events call back into this screen to chain clips, play sounds and release
            // thrown bottles.
            m_ScientistModel.AnimPlayer.RegisteredEvents["ButtonPushFinished"] = ScientistPushButtonAnimDone;
            m_ScientistModel.AnimPlayer.RegisteredEvents["PowerupFinished"] = ScientistPowerupFinished;


            ScreenManager.LoadingPercent = 0.75f;

            m_DrDenaliModel = new SkinnedModel.SkinnedModel(content.Load<Model>("Models\\Dr_Denali"));
            m_DrDenaliModel.AnimPlayer.RegisteredEvents["UsingComputer"] = DrDenaliUsingComputer;
            m_DrDenaliModel.AnimPlayer.RegisteredEvents["PowerupFinished"] = DrDenaliPowerupFinished;
            m_DrDenaliModel.AnimPlayer.RegisteredEvents["ThrowFinished"] = DrDenaliThrowFinished;
            m_DrDenaliModel.AnimPlayer.RegisteredEvents["ThrowRelease"] = DrDenaliThrowRelease;
            m_DrDenaliModel.PlayAnim("Idle");
            m_DrDenaliModel.WorldPosition = Matrix.CreateTranslation(-6.5f, 10f, 0f);

            ScreenManager.LoadingPercent = 0.85f;

            m_StinkometerFG = m_Sprites.SourceRectangle("Stinkometer FG");
            m_StinkometerBG = m_Sprites.SourceRectangle("Stinkometer BG");
            m_StinkometerBar = m_Sprites.SourceRectangle("Stinkometer Bar");


            ((NewtonGame)this.ScreenManager.Game).ResetElapsedTime();

            // The cursor starts at the screen centre.
            m_CursorPos = 0.5f * m_ScreenSize;

            m_FreshnessCircle = content.Load<Texture2D>("Sprites\\Freshness Circle");
            // Back-buffer-sized targets. Draw renders the level into the first and the distortion
            // into the second, then blends them through the post-process shader.
            m_MainRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth,
                ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight,
                false,
                SurfaceFormat.Color,
                DepthFormat.Depth24Stencil8, 
                ScreenManager.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            m_DistortionRenderTarget = new RenderTarget2D(ScreenManager.GraphicsDevice,
                ScreenManager.GraphicsDevice.PresentationParameters.BackBufferWidth,
                ScreenManager.GraphicsDevice.PresentationParameters.BackBufferHeight,
                false,
                SurfaceFormat.Color,
                DepthFormat.Depth24Stencil8, 
                ScreenManager.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);

            m_HudFont = content.Load<SpriteFont>("Fonts\\menuFont");
            m_PopupFont = content.Load<SpriteFont>("Fonts\\bigFont");

            ScreenManager.LoadingPercent = 0.95f;

            m_ButtonSprites[0] = m_Sprites.SourceRectangle("Button_A");
            m_ButtonSprites[1] = m_Sprites.SourceRectangle("Button_B");
            m_ButtonSprites[2] = m_Sprites.SourceRectangle("Button_X");
            m_ButtonSprites[3] = m_Sprites.SourceRectangle("Button_Y");
            m_ButtonSpritesOn[0] = m_Sprites.SourceRectangle("Button_W_A");
            m_ButtonSpritesOn[1] = m_Sprites.SourceRectangle("Button_W_B");
            m_ButtonSpritesOn[2] = m_Sprites.SourceRectangle("Button_W_X");
            m_ButtonSpritesOn[3] = m_Sprites.SourceRectangle("Button_W_Y");

            ScreenManager.LoadingPercent = 1.0f;

            m_LanvaVikMachineTextures = new Rectangle[30];

            // The 30 machine frames are taken as consecutive sprite-sheet indices from the first
            // named frame.
            int FirstFrameIndex = m_Sprites.GetIndex("lanvavik_machine_0001");
            for (int i = 0; i < 30; ++i)
            {
                m_LanvaVikMachineTextures[i] = m_Sprites.SourceRectangle(FirstFrameIndex + i);
            }


            m_DistortionShader = content.Load<Effect>("Shaders\\PostProcess");
            m_DistortionShader.Parameters["ViewportSize"].SetValue(new Vector2(kBackBufferWidth, kBackBufferHeight));

            m_DistortionSpriteBatch = new CustomSpriteBatch(ScreenManager.GraphicsDevice, content.Load<Effect>("Shaders\\DistortionSpriteBatch"));

            m_DangerTextures[0] = m_Sprites.SourceRectangle("Hey_Left");
            m_DangerTextures[1] = m_Sprites.SourceRectangle("Hey_Right");

            m_ModelEffect = content.Load<Effect>("Shaders\\SkinnedModel");

            // Parameters are cached once so DrawScientists can set them each frame without name
            // lookups.
            m_ModelView = m_ModelEffect.Parameters["View"];
            m_ModelProjection = m_ModelEffect.Parameters["Projection"];
            m_ModelBones = m_ModelEffect.Parameters["Bones"];
            m_ModelGlow = m_ModelEffect.Parameters["GlowColour"];

            m_Level.SetModelShader(m_ModelEffect);

            SetupSoundMap();

            SetupTutorials();

            m_KineticBlasterChargeSprite = m_Sprites.SourceRectangle("Kinetic_Charge");

            
            NewtonGame game = (NewtonGame) this.ScreenManager.Game;
            game.Audio.PlayMusic("GameMusic");
        }

        /// <summary>
        /// Maps the level's load progress 0..1 into 0.25..0.55. Example: 0.5 becomes 0.25 + 0.15 =
        /// 0.4.
        /// </summary>
        void LevelUpdateLoadingPercent(float Amount)
        {
            ScreenManager.LoadingPercent = 0.25f + Amount * 0.3f;
        }

        /// <summary>
        /// Event from the end of the scientist's powerup clip, which queues Idle next.
        /// </summary>
        void ScientistPowerupFinished(string Anim)
        {
            m_ScientistModel.AnimPlayer.SetNextClip(m_ScientistModel.AnimPlayer.SkinningData.AnimationClips["Idle"]);
        }

        void DrDenaliUsingComputer(string Anim)
        {
            // Channel 0 plays without keeping an instance, at position (0,0) with full volume.
            PlaySound(SoundType.ComputerUse, true, new Vector2(0, 0), 1, 0);
        }
        void DrDenaliPowerupFinished(string Anim)
        {
            // A running throw keeps its animation, so the powerup's end does not queue Idle over
            // it.
            if (!m_DrDenaliThrowing)
            {
                m_DrDenaliModel.AnimPlayer.SetNextClip(m_DrDenaliModel.AnimPlayer.SkinningData.AnimationClips["Idle"]);
            }
        }
        void DrDenaliThrowRelease(string Anim)
        {
            // Called at the throw animation's release event. The bottle is sent to the target
            // captured when the throw started.
            m_Level.ThrowLanvaVikToPoint(m_DrDenaliThrowTarget);
        }
        void DrDenaliThrowFinished(string Anim)
        {
            m_DrDenaliModel.AnimPlayer.SetNextClip(m_DrDenaliModel.AnimPlayer.SkinningData.AnimationClips["Idle"]);
            // Clearing the flag here allows the next throw and lets the Win clip start.
            m_DrDenaliThrowing = false;
        }
        /// <summary>
        /// Disposes the level, both render targets, the distortion batch and the private content
        /// manager in that order.
        /// </summary>
        public override void UnloadContent()
        {
            m_Level.Dispose();
            m_Level = null;

            m_MainRenderTarget.Dispose();
            m_DistortionRenderTarget.Dispose();
            m_DistortionSpriteBatch.Dispose();

            content.Dispose();
        }

        public override void Update(GameTime gameTime, InputState inputState, 
                                    bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Promotes the state requested during the last frame, so a SetPlayState call is seen
            // by the update and draw code one frame later.
            m_CurrentPlayState = m_NextPlayState;

            // The base screen update gets null input, and this screen handles input itself below.
            base.Update(gameTime, null, otherScreenHasFocus, coveredByOtherScreen);

            NewtonGame game = (NewtonGame)this.ScreenManager.Game;
            // Places the audio listener at the camera centre for positional sounds.
            game.Audio.Position = m_CurrentLookAtPos;

            bool PauseScreenActive = false;

            // Any PauseMenuScreen in the stack freezes this screen entirely, with neither branch
            // below running.
            foreach(GameScreen screen in ScreenManager.Screens)
            {
                if(screen.GetType() == typeof(PauseMenuScreen))
                {
                    PauseScreenActive = true;
                }
            }

            if (!PauseScreenActive)
            {
                // The full branch runs while this screen is active or after the end screen has
                // been pushed. Otherwise the lighter branch further down runs.
                if (IsActive || m_GoneToEndGameScreen)
                {
                    if (!m_ShownIntroScreen)
                    {
                        m_ShownIntroScreen = true;
                        // Pushed on the first active frame, which ends this update early.
                        ScreenManager.AddScreen(new LevelIntroScreen(m_Level, true), ControllingPlayer);
                        return;
                    }

                    if (m_Level.HasEnded)
                    {
                        m_UpdateSpeed = kPushScrollSpeed;
                    }
                    float fNextUpdateSpeed = m_UpdateSpeed;
                    bool HoldLevel = false;
                    // A tutorial pause either stops level time (PauseLevelUpdate) or keeps time
                    // running with the level held.
                    if (m_TutorialPause != null)
                    {
                        if (m_TutorialPause.PauseLevelUpdate)
                        {
                            fNextUpdateSpeed = 0;
                        }
                        else
                        {
                            HoldLevel = true;
                        }
                    }

                    // Win clips start once: the clip comparison stops them restarting every frame,
                    // and Denali waits for a running throw to finish.
                    if (m_Level.LevelCompleted
                        && m_ScientistModel.AnimPlayer.CurrentClip != m_ScientistModel.AnimPlayer.SkinningData.AnimationClips["Win"])
                    {
                        m_ScientistModel.AnimPlayer.StartClip(m_ScientistModel.AnimPlayer.SkinningData.AnimationClips["Win"]);
                    }

                    if (m_Level.LevelCompleted
                        && m_DrDenaliModel.AnimPlayer.CurrentClip != m_DrDenaliModel.AnimPlayer.SkinningData.AnimationClips["Win"]
                        && !m_DrDenaliThrowing)
                    {
                        m_DrDenaliModel.AnimPlayer.StartClip(m_DrDenaliModel.AnimPlayer.SkinningData.AnimationClips["Win"]);
                    }

                    // Milliseconds component of the frame time, turned into seconds. Real time
                    // drives UI animation, and LevelTimePassed is that time scaled by the
                    // slow-motion or pause factor.
                    double ms = gameTime.ElapsedGameTime.Milliseconds;
                    float timePassed = (float)(ms / 1000.0);
                    float LevelTimePassed = fNextUpdateSpeed * timePassed;

                    m_DangerPointers.Clear();
                    foreach (GameLevelEnemy anEnemy in m_Level.Enemies)
                    {
                        Vector2 EnemyPos = anEnemy.PhysicsBody.Position;
                        // Only enemies near the world origin are considered, and of those only
                        // ones whose screen position is outside the back buffer get a pointer.
                        if (EnemyPos.Length() < kPlayerDangerDistance)
                        {
                            Vector2 ScreenPos = GetScreenPos(anEnemy.PhysicsBody.Position);
                            if (ScreenPos.X < 0
                                || ScreenPos.X > kBackBufferWidth
                                || ScreenPos.Y < 0
                                || ScreenPos.Y > kBackBufferHeight)
                            {
                                //Off the screen, show a pointy thing
                                Vector2 Dir = (ScreenPos - new Vector2(kBackBufferWidth / 2, kBackBufferHeight / 2));
                                Dir.Normalize();

                                float Dist1 = float.MaxValue;
                                float Dist1Proj = kBackBufferWidth / 2 - kDangerXOffset;
                                if (Dir.X < -0.00001)
                                {
                                    Dist1 = -Dist1Proj / Dir.X;
                                }
                                else if (Dir.X > 0.00001)
                                {
                                    Dist1 = Dist1Proj / Dir.X;
                                }
                                float Dist2 = float.MaxValue;
                                float Dist2Proj = kBackBufferHeight / 2 - kDangerYOffset;
                                if (Dir.Y < -0.00001)
                                {
                                    Dist2 = -Dist2Proj / Dir.Y;
                                }
                                else if (Dir.Y > 0.00001)
                                {
                                    Dist2 = Dist2Proj / Dir.Y;
                                }

                                float ChosenDist = 0;
                                if (Dist1 < Dist2)
                                {
                                    ChosenDist = Dist1;
                                }
                                else
                                {
                                    ChosenDist = Dist2;
                                }

                                Vector2 Pos = new Vector2(kBackBufferWidth / 2, kBackBufferHeight / 2) + (Dir * ChosenDist);
                                m_DangerPointers.Add(new DangerPointer(ref Pos, (float)Math.Atan2(Dir.Y, Dir.X)));
                            }
                        }
                    }
                    // The cooldown runs down only while no enemy is off-screen. The warning plays
                    // the first frame pointers appear after it has reached 0, then restarts at 1
                    // s.
                    if (m_DangerPointers.Count == 0)
                    {
                        m_TimeSinceLastDangerSound -= LevelTimePassed;
                        if (m_TimeSinceLastDangerSound < 0)
                        {
                            m_TimeSinceLastDangerSound = 0;
                        }
                    }
                    else
                    {
                        if (m_TimeSinceLastDangerSound == 0)
                        {
                            game.Audio.PlayCue(AudioComponent.SFX.Hey);
                            m_TimeSinceLastDangerSound = kMinTimeBetweenHeySound;
                        }
                    }
                    // Flash phase 0..1 per second of level time. Draw turns it into a sine fade.
                    m_InDangerFlashTimer += LevelTimePassed * kInDangerFlashSpeed;
                    if (m_InDangerFlashTimer > 1)
                    {
                        m_InDangerFlashTimer = 0;
                    }

                    m_CursorRotation += timePassed * kCursorSpinSpeed;

                    // Models and level advance on level time, so both slow down at the end and
                    // stop during a level-pausing tutorial.
                    m_ScientistModel.Update(TimeSpan.FromSeconds(LevelTimePassed));
                    m_DrDenaliModel.Update(TimeSpan.FromSeconds(LevelTimePassed));
                    m_Level.Update(LevelTimePassed, HoldLevel);

                    // The level reports explosions per frame. ShakeScreen decides whether a new
                    // shake may start.
                    if (m_Level.ExplosionHappenedThisFrame)
                    {
                        ShakeScreen();
                    }

                    if (inputState != null)
                    {
                        // Handle gameplay input
                        HandleInput(inputState);
                    }
                    // Zoom follows level time, but scrolling uses real time so the camera still
                    // moves while the level is paused.
                    UpdateZoom(LevelTimePassed);
                    UpdateScrolling(timePassed);

                    if (inputState != null)
                    {
                        if (m_TutorialPause != null)
                        {
                            // We've reached a condition we're waiting on
                            if (m_TutorialPause.WaitCondition.Update(timePassed, inputState))
                            {
                                m_TutorialPause = null; 
                                m_TutorialHighlight = null;
                                m_TutorialHasPausedLevel = false;
                            }
                            // Ignore all gameplay input while tutorial pause
                            inputState = null;
                        }

                        // A press on a HUD panel skips every per-state update this frame, so the
                        // same A is not also read by the current mode.
                        if (!UpdateHudClicks(inputState))
                        {
                            UpdateSelectingObject(timePassed, inputState);
                            UpdatePlacingObject(timePassed, inputState);
                            UpdateSelectingConnector(timePassed, inputState);
                            UpdatePlacingConnectorStart(timePassed, inputState);
                            UpdatePlacingConnectorEnd(timePassed, inputState);
                            UpdateDraggingConnector(timePassed, inputState);
                            UpdateThrowingLanvaVik(timePassed, inputState);
                            UpdateMainScreen(timePassed, inputState);
                        }
                    }
                    UpdateCursor();
                    float Target = m_Level.GetProgress();
                    // The bar rises at 10 times the gap per second, at least 0.1 per second, and
                    // is clamped at the target. Example: fill 0.2, target 0.5, 1/60 s gives +0.05.
                    // A falling target pulls it down at 10 times the gap with no minimum.
                    float FillSpeed = (Target - m_StinkometerFillAmount) * kStinkometerFillSpeed;

                    if (FillSpeed < kStinkometerMinFillSpeed && FillSpeed > 0)
                        FillSpeed = kStinkometerMinFillSpeed;

                    m_StinkometerFillAmount += FillSpeed * timePassed;

                    if (m_StinkometerFillAmount > Target)
                        m_StinkometerFillAmount = Target;

                    m_LanvaVikMachineAnimTimer += LevelTimePassed * kLanvaVikMachineAnimSpeed;
                    while (m_LanvaVikMachineAnimTimer >= 1)
                    {
                        m_LanvaVikMachineAnimTimer -= 1;
                    }

                    foreach (PopupPowerupText CurrentText in m_PopupText)
                    {
                        CurrentText.Update(timePassed);
                    }

                    // The shake timer runs first, and the delay starts counting down only after it
                    // reaches 0.
                    if (m_ScreenShakeTimer > 0)
                    {
                        m_ScreenShakeTimer -= LevelTimePassed;
                        if (m_ScreenShakeTimer <= 0)
                        {
                            m_ScreenShakeTimer = 0;
                        }
                    }
                    else
                    {
                        if (m_ScreenShakeDelay > 0)
                        {
                            m_ScreenShakeDelay -= LevelTimePassed;
                            if (m_ScreenShakeDelay <= 0)
                            {
                                m_ScreenShakeDelay = 0;
                            }
                        }
                    }

                    m_TutorialCameraPos2 = null;
                    if (!m_Level.HasEnded)
                    {
                        // New tutorials are looked for only while the level is still running.
                        UpdateTutorials(timePassed);
                    }
                }
                else
                {
                    // Inactive branch, for example while a popup screen covers this one. Animation
                    // and the level keep ticking on real time, but gameplay states get null input.
                    double ms = gameTime.ElapsedGameTime.Milliseconds;
                    float timePassed = (float)(ms / 1000.0);

                    m_CursorRotation += timePassed * kCursorSpinSpeed;


                    if (inputState != null)
                    {
                        // Handle gameplay input
                        HandleInput(inputState);
                    }

                    m_ScientistModel.Update(TimeSpan.FromSeconds(timePassed));
                    m_DrDenaliModel.Update(TimeSpan.FromSeconds(timePassed));

                    float LevelUpdateAmount = timePassed;
                    if (m_TutorialHasPausedLevel)
                    {
                        LevelUpdateAmount = 0;
                    }
                    // The level is held here, and its time stops entirely while a tutorial has
                    // paused it.
                    m_Level.Update(LevelUpdateAmount, true);

                    m_LanvaVikMachineAnimTimer += timePassed * kLanvaVikMachineAnimSpeed;
                    while (m_LanvaVikMachineAnimTimer >= 1)
                    {
                        m_LanvaVikMachineAnimTimer -= 1;
                    }

                    UpdateZoom(timePassed);
                    UpdateScrolling(timePassed);

                    inputState = null;
                    if (!UpdateHudClicks(inputState))
                    {
                        UpdateSelectingObject(timePassed, inputState);
                        UpdatePlacingObject(timePassed, inputState);
                        UpdateSelectingConnector(timePassed, inputState);
                        UpdatePlacingConnectorStart(timePassed, inputState);
                        UpdatePlacingConnectorEnd(timePassed, inputState);
                        UpdateDraggingConnector(timePassed, inputState);
                        UpdateThrowingLanvaVik(timePassed, inputState);
                        UpdateMainScreen(timePassed, inputState);
                    }
                    // Resets the cursor to the plain sprite with no tooltip while the screen is
                    // inactive.
                    m_CursorTooltip = null;
                    m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor");
                    m_CursorInnerColour = Color.White;
                }
            }

            // Eases the camera from the position saved when the tutorial started toward the
            // tutorial's destination with sin(t * π/2), and releases it at t = 1.
            if (!m_Level.HasEnded && m_TutorialCameraPos2 != null)
            {
                m_TutorialCameraPanTime += kTutorialCameraPanSpeed * (gameTime.ElapsedGameTime.Milliseconds / 1000f);
                if (m_TutorialCameraPanTime > 1)
                {
                    m_TutorialCameraPanTime = 1f;
                }
                float LerpAmount = (float)Math.Sin(Math.PI * 0.5f * m_TutorialCameraPanTime);
                m_CurrentLookAtPos = Vector2.Lerp(m_TutorialCameraPos1, m_TutorialCameraPos2.Value, LerpAmount);
                if(m_TutorialCameraPanTime == 1)
                {
                    m_TutorialCameraPos2 = null;
                }
            }

            // Score
            if (m_Level.GetScore() != m_Score)
            {
                m_Score = m_Level.GetScore();
                // "D10" pads to ten digits. Example: 1234 becomes "0000001234".
                m_ScoreText = m_Score.ToString("D10", CultureInfo.InvariantCulture);
            }
            // The high-score sound plays once per level, and only when a positive score was
            // already stored for this level.
            if (m_Level.GetScore() > ((NewtonGame)this.ScreenManager.Game).GetScoreForLevel(m_Location, m_LevelIndex)
                && ((NewtonGame)this.ScreenManager.Game).GetScoreForLevel(m_Location, m_LevelIndex) > 0
                && !m_PlayedHighScoreSound)
            {
                m_PlayedHighScoreSound = true;
                PlaySound(SoundType.Highscore, false, new Vector2(), 1, 0);
            }

            //Bonus score
            if (m_Level.GetBonusScore() != m_BonusScore)
            {
                m_BonusScore = m_Level.GetBonusScore();
                if (m_BonusScore != 0)
                {
                    m_BonusScoreText = m_BonusScore.ToString(CultureInfo.InvariantCulture);

                    // Mirrors a pulse past its midpoint (0.8 becomes 0.2). sin(π * 0.8) equals
                    // sin(π * 0.2), so the scale does not jump while the pulse restarts.
                    if (m_BonusScorePulse > kBonusPulseScale)
                    {
                        m_BonusScorePulse = 1f - m_BonusScorePulse;
                    }
                }
            }

            float Time = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            //Pulse
            if (m_BonusScorePulse < 1)
            {
                m_BonusScorePulse += Time * kBonusScorePulseSpeed;
                if (m_BonusScorePulse > 1)
                {
                    m_BonusScorePulse = 1;
                }
            }

            //Fade
            if (m_BonusScore == 0 || m_Level.HasEnded)
            {
                if (m_BonusScoreFade > 0)
                {
                    m_BonusScoreFade -= Time * kBonusScoreFadeOutSpeed;
                    if (m_BonusScoreFade < 0)
                    {
                        m_BonusScoreFade = 0;
                    }
                }
            }
            else
            {
                if (m_BonusScoreFade < 1)
                {
                    m_BonusScoreFade += Time * kBonusScoreFadeOutSpeed;
                    if (m_BonusScoreFade > 1)
                    {
                        m_BonusScoreFade = 1;
                    }
                }
            }

            // The attacks line is used only on levels with an attack limit, and is rebuilt only
            // when the count changes.
            if (m_Level.Win_WithXAttacks > 0
                && m_Level.NumAttacks != m_LastNumAttacks)
            {
                m_LastNumAttacks = m_Level.NumAttacks;
                int UsedAttacks = m_Level.NumAttacks;
                if (m_Level.LevelCompleted)
                {
                    //Do no let the level finish saying more attacks have been used than actually were
                    UsedAttacks = Math.Min(UsedAttacks, m_Level.Win_WithXAttacks);
                }
                m_NumAttacksText = String.Format("ATTACKS USED: {0} / {1}", UsedAttacks, m_Level.Win_WithXAttacks);
            }



            // The end screen is pushed while this screen is active. m_GoneToEndGameScreen then
            // keeps the full update branch running underneath it.
            if (IsActive && m_Level.HasEnded)
            {
                if (m_Level.LevelFailed)
                {
                    // Player lost
                    game.Audio.FadeMusicOut(null);
                    ScreenManager.AddScreen(new GameOverScreen(m_Location, m_Level.LevelIndex), ControllingPlayer);
                }
                else
                {
                    // Player won
                    ScreenManager.AddScreen(new LevelCompleteScreen(m_Sprites, m_Level.SpeechLines, m_Location, m_Level.LevelIndex), ControllingPlayer);
                    game.CompleteLevel(m_Location, m_LevelIndex, m_Score);
                }

                m_GoneToEndGameScreen = true;
            }
        }

        /// <summary>
        /// Starts a shake whose strength comes from the nearest of this frame's explosions.
        /// Strength 1 within 1000 measured units, falling by 0.002 per unit beyond that and
        /// reaching 0 at 1500. Example: 1250 gives 1 - 250 * 0.002 = 0.5.
        /// </summary>
        private void ShakeScreen()
        {
            // While a shake or its delay is still running, new explosions do not start another.
            if (m_ScreenShakeDelay == 0)
            {
                m_ScreenShakeScale = 0;
                foreach (Vector2 CurrentPos in m_Level.ExplosionPositionsThisFrame)
                {
                    float Distance = Vector2.Distance(GetScreenPos(CurrentPos), m_CurrentLookAtPos);
                    float Factor = Distance - kMinDistanceForShakeTrailOff;
                    if (Factor < 0)
                    {
                        Factor = 0;
                    }
                    Factor *= kScreenShakeTrailOff;
                    Factor = 1f - Factor;
                    if (Factor < 0)
                    {
                        Factor = 0;
                    }
                    if (Factor > m_ScreenShakeScale)
                    {
                        m_ScreenShakeScale = Factor;
                    }
                }
                m_ScreenShakeTimer = kScreenShakeTime;
                m_ScreenShakeDelay = kScreenShakeMinDelay;
            }
        }
        /// <summary>
        /// Handles A presses over the HUD panels: the connector slots, the lanvavik panel and the
        /// object slots. It returns true when the press landed on a panel, so gameplay ignores it.
        /// Null input never counts as a click.
        /// </summary>
        private bool UpdateHudClicks(InputState inputState)
        {
            if (inputState == null)
            {
                return false;
            }

            PlayerIndex player;
            if (inputState.IsNewButtonPress(Buttons.A, ControllingPlayer, out player))
            {
                for (int i = 0; i < NewtonLevel.Level.kMaxConnectorsAvailable; i++)
                {
                    if (m_ConnectorHudAABB[i].Contains((int)m_CursorPos.X, (int)m_CursorPos.Y))
                    {
                        // The previous slot animates back only if a connector mode was already
                        // showing it. Otherwise -1 means there is nothing to return.
                        m_LastSelectedConnector = m_CurrentlySelectedConnector;
                        if (m_CurrentPlayState != PlayState.SelectingConnector
                            && m_CurrentPlayState != PlayState.PlacingConnectorStart
                            && m_CurrentPlayState != PlayState.PlacingConnectorEnd
                            && m_CurrentPlayState != PlayState.DraggingConnector)
                        {
                            m_LastSelectedConnector = -1;
                        }
                        // SetPlayState resets the index to 0, so the clicked slot is assigned
                        // after it.
                        SetPlayState(PlayState.SelectingConnector);

                        m_CurrentlySelectedConnector = i;

                        m_SelectingConnectorGetOutTimer = 1f;
                        m_SelectingConnectorPutBackTimer = 1f;
                        return true;
                    }
                }
                if (m_LanvaVikHudAABB.Contains((int)m_CursorPos.X, (int)m_CursorPos.Y))
                {
                    // A press on the lanvavik panel always counts as a click, even when no bottle
                    // is charged.
                    if (m_Level.HasLanvaVikCharged())
                    {
                        SetPlayState(PlayState.ThrowingLanvaVik);
                    }
                    return true;
                }
                for (int i = 0; i < NewtonLevel.Level.kMaxObjectsAvailable; i++)
                {
                    if (m_ObjectHudAABB[i].Contains((int)m_CursorPos.X, (int)m_CursorPos.Y))
                    {
                        // A click on an empty slot is still consumed but changes nothing.
                        if (i < m_Level.AvailableObjects.Count && m_Level.AvailableObjects[i] != null)
                        {
                            m_LastSelectedObject = m_CurrentlySelectedObject;
                            if (m_CurrentPlayState != PlayState.SelectingObject)
                            {
                                m_LastSelectedObject = -1;
                            }
                            SetPlayState(PlayState.SelectingObject);

                            m_CurrentlySelectedObject = i;    
                        
                            m_SelectingObjectGetOutTimer = 1f;
                            m_SelectingObjectPutBackTimer = 1f;
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Resets the cursor to plain, then lets each mode's cursor method adjust it. Each method
        /// acts only when its state is current.
        /// </summary>
        void UpdateCursor()
        {
            m_CursorTooltip = null;
            m_CursorInnerSpriteRect = m_Sprites.SourceRectangle("Cursor");
            m_CursorInnerColour = Color.White;
            UpdateMainScreenCursor();
            UpdateSelectingObjectCursor();
            UpdateSelectingConnectorCursor();
            UpdatePlacingConnectorStartCursor();
            UpdatePlacingConnectorEndCursor();
            UpdatePlacingObjectCursor();
            UpdateDraggingConnectorCursor();
            UpdateThrowingLanvaVikCursor();
        }
        /// <summary>
        /// Moves the zoom toward its target at least kMinDrawScaleZoom units per step before the
        /// speed factor, so it never creeps in slowly at the end. An overshoot past the target
        /// snaps onto it. Example: from 3.2 to 6.4 at 10x speed, a 0.05 s step adds 3.2*0.05*10 =
        /// 1.6.
        /// </summary>
        void UpdateZoom(float DeltaTime)
        {
            float delta = m_TargetDrawScale - m_DrawScale;

            if (delta > 0 && delta < kMinDrawScaleZoom)
            {
                delta = kMinDrawScaleZoom;
            }
            if (delta < 0 && delta > -kMinDrawScaleZoom)
            {
                delta = -kMinDrawScaleZoom;
            }

            float OldDrawScale = m_DrawScale;
            m_DrawScale += delta * DeltaTime * kDrawScaleZoomSpeed;

            if (m_DrawScale > m_TargetDrawScale && OldDrawScale < m_TargetDrawScale
                || m_DrawScale < m_TargetDrawScale && OldDrawScale > m_TargetDrawScale)
            {
                m_DrawScale = m_TargetDrawScale;
            }
        }
        void UpdateScrolling(float DeltaTime)
        {
            // Reads the gamepad directly rather than the input state, so stick movement still
            // works while a tutorial pause nulls gameplay input.
            Vector2 RightStick = GamePad.GetState(ControllingPlayer.Value).ThumbSticks.Right;

            if (Math.Abs(RightStick.X) < kThumbstickDeadZone)
            {
                RightStick.X = 0;
            }
            if (Math.Abs(RightStick.Y) < kThumbstickDeadZone)
            {
                RightStick.Y = 0;
            }

            // The right stick pans the camera at 300 world units per second.
            m_CurrentLookAtPos += RightStick * DeltaTime * kScrollSpeed;

            Vector2 LeftStick = GamePad.GetState(ControllingPlayer.Value).ThumbSticks.Left;

            if (Math.Abs(LeftStick.X) < kThumbstickDeadZone)
            {
                LeftStick.X = 0;
            }
            if (Math.Abs(LeftStick.Y) < kThumbstickDeadZone)
            {
                LeftStick.Y = 0;
            }

            //Flip inputs            
            LeftStick.Y *= -1;

            m_CursorPos += LeftStick * DeltaTime * kCursorSpeed;

            // Pushing past a border moves the camera by a quarter world unit per pixel of
            // overshoot and holds the cursor at the border. Example: cursor driven to x = 80
            // against a 96 border gives a camera move of -4. The Y cases subtract because world y
            // points up.
            if (m_CursorPos.X < kCursorBorder)
            {
                m_CurrentLookAtPos.X += (m_CursorPos.X - kCursorBorder) * kPushScrollSpeed;

                m_CursorPos.X = kCursorBorder;
            }
            if (m_CursorPos.X > m_ScreenSize.X - kCursorBorder)
            {
                m_CurrentLookAtPos.X += (m_CursorPos.X - (m_ScreenSize.X - kCursorBorder)) * kPushScrollSpeed;

                m_CursorPos.X = m_ScreenSize.X - kCursorBorder;
            }
            if (m_CursorPos.Y < kCursorBorder)
            {
                m_CurrentLookAtPos.Y -= (m_CursorPos.Y - kCursorBorder) * kPushScrollSpeed;

                m_CursorPos.Y = kCursorBorder;
            }
            if (m_CursorPos.Y > m_ScreenSize.Y - kCursorBorder)
            {
                m_CurrentLookAtPos.Y -= (m_CursorPos.Y - (m_ScreenSize.Y - kCursorBorder)) * kPushScrollSpeed;

                m_CursorPos.Y = m_ScreenSize.Y - kCursorBorder;
            }
            // The camera is clamped to the level's view bounds after all movement.
            if (m_CurrentLookAtPos.X < m_Level.MinViewBounds.X)
            {
                m_CurrentLookAtPos.X = m_Level.MinViewBounds.X;
            }
            if (m_CurrentLookAtPos.X > m_Level.MaxViewBounds.X)
            {
                m_CurrentLookAtPos.X = m_Level.MaxViewBounds.X;
            }
            if (m_CurrentLookAtPos.Y < m_Level.MinViewBounds.Y)
            {
                m_CurrentLookAtPos.Y = m_Level.MinViewBounds.Y;
            }
            if (m_CurrentLookAtPos.Y > m_Level.MaxViewBounds.Y)
            {
                m_CurrentLookAtPos.Y = m_Level.MaxViewBounds.Y;
            }
        }

        public override void HandleInput(InputState input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            // Look up inputs for the active player profile.
            int playerIndex = (int)ControllingPlayer.Value;

            KeyboardState keyboardState = input.CurrentKeyboardStates[playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[playerIndex];
            // The game pauses either if the user presses the pause button, or if
            // they unplug the active gamepad. This requires us to keep track of
            // whether a gamepad was ever plugged in, because we don't want to pause
            // on PC if they are playing with a keyboard and have no gamepad at all!
            bool gamePadDisconnected = !gamePadState.IsConnected &&
                                       input.GamePadWasConnected[playerIndex];

            if (input.IsPauseGame(ControllingPlayer) || gamePadDisconnected)
            {
                ScreenManager.AddScreen(new PauseMenuScreen(m_Location, m_LevelIndex, m_Level, this), ControllingPlayer);
            }
            // Toggles the zoom target between 3.2 and 6.4. UpdateZoom eases toward it.
            if (input.IsControlZoom(ControllingPlayer))
            {
                if (m_TargetDrawScale == kDrawScale1)
                {
                    m_TargetDrawScale = kDrawScale2;
                }
                else
                {
                    m_TargetDrawScale = kDrawScale1;
                }
            }
        }

        /// <summary>
        /// Inverse of GetScreenPos without the shake: offset from the screen centre, y flipped,
        /// divided by the zoom, then added to the camera. Example: 1280x720, cursor (800,200), zoom
        /// 3.2, camera (10,5) gives (160,160) / 3.2 = (50,50), so world (60,55).
        /// </summary>
        public Vector2 CursorPosInWorldSpace()
        {
            Vector2 CursorWorldPos = m_CurrentLookAtPos;
            Vector2 CursorOffset = m_CursorPos;
            CursorOffset -= 0.5f * m_ScreenSize;
            CursorOffset.Y *= -1;
            CursorOffset /= m_DrawScale;
            CursorWorldPos += CursorOffset;
            return CursorWorldPos;
        }
        /// <summary>
        /// Shake offset for drawing only: amplitude 10 * timer * scale, decaying linearly, with a
        /// different sine frequency on each axis so the motion does not repeat along one line.
        /// </summary>
        private Vector2 GetLookatPos()
        {
            Vector2 LookAtPos = m_CurrentLookAtPos;
            if (m_ScreenShakeTimer > 0)
            {
                float Amount = MathHelper.Lerp(0, kScreenShakeAmount, m_ScreenShakeTimer / kScreenShakeTime) * m_ScreenShakeScale;
                LookAtPos.X += (float)Math.Sin((1f - m_ScreenShakeTimer) * 67.73265f) * Amount;
                LookAtPos.Y += (float)Math.Sin((1f - m_ScreenShakeTimer) * 59.432034f) * Amount;
            }
            return LookAtPos;
        }

        /// <summary>
        /// World to screen pixels: relative to the shaken camera, y flipped, scaled by the zoom and
        /// moved to the screen centre.
        /// </summary>
        private Vector2 GetScreenPos(Vector2 WorldPos)
        {
            WorldPos -= GetLookatPos();
            WorldPos.Y *= -1;
            WorldPos *= m_DrawScale;
            WorldPos += 0.5f * m_ScreenSize;
            return WorldPos;
        }

        /// <summary>
        /// Renders the background and level into m_MainRenderTarget and the distortion into
        /// m_DistortionRenderTarget. It then draws freshness circles to the back buffer, composites
        /// the main target over them through the post-process shader, and draws HUD, cursor and
        /// text on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch; 
            ScreenManager.GraphicsDevice.SetRenderTarget(0, m_MainRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0); 
            Vector2 LookAtPos = GetLookatPos();
            Matrix ViewMatrix = Matrix.CreateTranslation(-LookAtPos.X, -LookAtPos.Y, -10);
            Matrix ProjectionMatrix;

            Viewport theView = ScreenManager.GraphicsDevice.Viewport;
            // Orthographic view as wide as the viewport in world units at the current zoom, so one
            // world unit spans m_DrawScale pixels.
            ProjectionMatrix = Matrix.CreateOrthographic(theView.Width / m_DrawScale, ScreenManager.GraphicsDevice.Viewport.Height / m_DrawScale, 0.1f, 100);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Deferred,
                       SaveStateMode.None);

            // Background scale between 0.667 at zoom 3.2 and 1 at zoom 6.4.
            float fBack = (m_DrawScale - kDrawScale1) / kDrawScale1;
            float NewBackboardAmount = MathHelper.Lerp(kBGDrawScale1, kBGDrawScale2, fBack);

            // Camera position as a fraction of the level's max view bounds, with y flipped. It
            // slides the oversized background for a parallax effect.
            Vector2 pos = new Vector2(LookAtPos.X / m_Level.MaxViewBounds.X, -LookAtPos.Y / m_Level.MaxViewBounds.Y);

            Rectangle bgRect = new Rectangle(0, 
                0, 
                (int)(m_BGTexture.Width * NewBackboardAmount), 
                (int)(m_BGTexture.Height * NewBackboardAmount));

            // Slides the background through its spare size. Example: width 1920 gives 640 spare
            // pixels, so camera X at 0 places it at -320 and at the max bound at -640. The clamps
            // below keep the background covering the whole back buffer.
            float xDif = bgRect.Width - kBackBufferWidth;
            float yDif = bgRect.Height - kBackBufferHeight;
            bgRect.X -= (int)((0.5f + kBackgroundOffsetScaleX * 0.5f * pos.X) * xDif);
            bgRect.Y -= (int)((0.5f + kBackgroundOffsetScaleY * 0.5f * pos.Y) * yDif);
            if (bgRect.X > 0)
            {
                bgRect.X = 0;
            }
            if (bgRect.Y > 0)
            {
                bgRect.Y = 0;
            }
            if (bgRect.X + bgRect.Width < kBackBufferWidth)
            {
                int DifX = kBackBufferWidth - (bgRect.X + bgRect.Width);
                bgRect.X += DifX; 
            }
            if (bgRect.Y + bgRect.Height < kBackBufferHeight)
            {
                int DifY = kBackBufferHeight - (bgRect.Y + bgRect.Height);
                bgRect.Y += DifY;
            }
            spriteBatch.Draw(m_BGTexture, bgRect, Color.White);

            spriteBatch.End();


            m_Level.Draw(ScreenManager.GraphicsDevice, spriteBatch, ViewMatrix, ProjectionMatrix, m_DrawScale);

            ScreenManager.GraphicsDevice.SetRenderTarget(0, m_DistortionRenderTarget);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Color.Gray, 1.0f, 0); 

            m_DistortionSpriteBatch.SetTexture(m_Sprites.Texture, 0);
            m_DistortionSpriteBatch.Begin();

            m_Level.DrawDistortion(ScreenManager.GraphicsDevice, m_DistortionSpriteBatch, spriteBatch, ViewMatrix, ProjectionMatrix, m_DrawScale);

            m_DistortionSpriteBatch.End();

            ScreenManager.GraphicsDevice.SetRenderTarget(0, null);
            ScreenManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Color.Gray, 1.0f, 0); 

            // Builds the same pixel transform as GetScreenPos: y flipped, translation scaled by
            // the zoom and shifted to the screen centre, so sprites can be placed in world
            // coordinates.
            ViewMatrix *= Matrix.CreateScale(1, -1, 1);

            Matrix view = Matrix.Identity;
            Vector3 diff = ViewMatrix.Translation;
            diff.Z = 0;
            diff *= m_DrawScale;
            view.Translation = diff;
            view *= Matrix.CreateTranslation(640, 360, 0);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Deferred,
                       SaveStateMode.None,
                       view);

            m_Level.DrawFreshnessCircles(m_FreshnessCircle, spriteBatch, m_DrawScale);

            spriteBatch.End();

            // Immediate mode applies the render states and shader set after Begin to the draw that
            // follows.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Immediate,
                       SaveStateMode.None);

            // Destination-colour times source plus zero: the scene multiplies over the freshness
            // circles already drawn in the back buffer.
            ScreenManager.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            ScreenManager.GraphicsDevice.RenderState.SourceBlend = Blend.DestinationColor;
            ScreenManager.GraphicsDevice.RenderState.DestinationBlend = Blend.Zero;

            m_DistortionShader.Begin(SaveStateMode.None);

            m_DistortionShader.CurrentTechnique.Passes[0].Begin();

            {
                // The distortion target is bound to sampler 1 for the post-process shader, while
                // the sprite batch supplies the main target as texture 0.
                ScreenManager.GraphicsDevice.Textures[1] = m_DistortionRenderTarget.GetTexture();
                spriteBatch.Draw(m_MainRenderTarget.GetTexture(), Vector2.Zero, Color.White);
            }

            m_DistortionShader.CurrentTechnique.Passes[0].End();

            
            m_DistortionShader.End();

            spriteBatch.End();


            // HUD panels draw after the composite, in a fixed order, each deciding itself whether
            // to show.
            DrawMainScreen();

            DrawSelectingObject();
            DrawSelectingConnector();
            DrawPlacingObject();
            DrawPlacingConnectorStart();
            DrawPlacingConnectorEnd();
            DrawDraggingConnector();
            DrawThrowingLanvaVik();

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Deferred,
                       SaveStateMode.None);

            for (int i = 0, c = m_DangerPointers.Count; i < c; i++)
            {
                DangerPointer CurrentPointer = m_DangerPointers[i];
                float Rotation = 0;
                Rectangle SpriteRect;
                // Pointers on the left half use the left sprite turned by π, so together with the
                // pointer's own angle the arrow faces the enemy.
                if (CurrentPointer.ScreenPos.X < kBackBufferWidth * 0.5f)
                {
                    SpriteRect = m_DangerTextures[0];
                    Rotation = MathHelper.Pi;
                }
                else
                {
                    SpriteRect = m_DangerTextures[1];
                }
                // Alpha 0.5 + 0.5 * sin(2π * timer) pulses between 0 and 1 once per second of
                // level time.
                float DangerFade = 0.5f * (float)Math.Sin(m_InDangerFlashTimer * Math.PI * 2) + 0.5f;
                if (DangerFade > 1)
                {
                    DangerFade = 1;
                }
                Color drawColour = new Color(1, 1, 1, DangerFade);
                spriteBatch.Draw(m_Sprites.Texture, CurrentPointer.ScreenPos, SpriteRect, drawColour, Rotation + CurrentPointer.Rotation,
                    new Vector2(0.5f * SpriteRect.Width, 0.5f * SpriteRect.Height), 1f, SpriteEffects.None, 0);
            }

            spriteBatch.Draw(m_Sprites.Texture, m_CursorPos, m_CursorSpriteRect, Color.White, m_CursorRotation,
                new Vector2(m_CursorSpriteRect.Width, m_CursorSpriteRect.Height) * 0.5f, 1f, SpriteEffects.None, 0);

            spriteBatch.Draw(m_Sprites.Texture, m_CursorPos, m_CursorInnerSpriteRect, m_CursorInnerColour, 0,
                new Vector2(m_CursorInnerSpriteRect.Width, m_CursorInnerSpriteRect.Height) * 0.5f, 1f, SpriteEffects.None, 0);

            if (m_CursorTooltip != null)
            {
                Vector2 tooltipPos = m_CursorPos + kCursorTooltipOffset;
                // Box width is the scaled text width plus the 16-pixel button and the 4-pixel gap.
                // The shadow rectangle is drawn one pixel larger all round, then the coloured box.
                Vector2 tooltipBG = m_HudFont.MeasureString(m_CursorTooltip);
                tooltipBG *= kTooltipScale;
                tooltipBG.X += kTooltipButtonSize.X + kTooltipSpace;

                //Shadow
                spriteBatch.Draw(m_BlankTexture, new Rectangle(
                    (int)tooltipPos.X - 1,
                    (int)tooltipPos.Y - 1, 
                    (int)tooltipBG.X + 2 * (int)kTooltipPadding,
                    (int)tooltipBG.Y + 2), Color.Black);

                
                spriteBatch.Draw(m_BlankTexture, new Rectangle(
                    (int)tooltipPos.X,
                    (int)tooltipPos.Y, 
                    (int)tooltipBG.X + (int)kTooltipPadding,
                    (int)tooltipBG.Y), kTooltipColour);


                spriteBatch.Draw(m_Sprites.Texture, tooltipPos + kTooltipButtonOffset, m_ButtonSpritesOn[0], Color.White,
                    0, new Vector2(), kTooltipButtonSize.X / m_ButtonSpritesOn[0].Width, SpriteEffects.None, 0);

                tooltipPos.X += kTooltipButtonSize.X;

                spriteBatch.DrawString(m_HudFont, m_CursorTooltip, tooltipPos + new Vector2(5, 1), 
                    Color.Black, 0, new Vector2(), kTooltipScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(m_HudFont, m_CursorTooltip, tooltipPos + new Vector2(4, 0), 
                    Color.White, 0, new Vector2(), kTooltipScale, SpriteEffects.None, 0);
            }

            Vector2 StinkBGSize = new Vector2(m_StinkometerBG.Width, m_StinkometerBG.Height);
            spriteBatch.Draw(m_Sprites.Texture, kStinkometerHudPos, m_StinkometerBG, Color.White, 0, StinkBGSize * 0.5f, 1f, SpriteEffects.None, 0);

            Rectangle BarRect = m_StinkometerBar;
            // The bar sprite is cropped to the fill fraction, so it reveals rather than stretches.
            // It is drawn from the background's top-left corner.
            BarRect.Width = (int)(m_StinkometerFillAmount * BarRect.Width);
            spriteBatch.Draw(m_Sprites.Texture, kStinkometerHudPos - StinkBGSize * 0.5f, BarRect, Color.White);

            spriteBatch.Draw(m_Sprites.Texture, kStinkometerHudPos, m_StinkometerFG, Color.White, 0, StinkBGSize * 0.5f, 1f, SpriteEffects.None, 0);

            foreach (PopupPowerupText CurrentText in m_PopupText)
            {
                CurrentText.Draw(spriteBatch, kPopupPowerupTextPos, m_PopupFont);
            }

            if (m_BonusScoreText.Length > 0 && m_BonusScoreFade > 0)
            {
                Color BonusTextColourFG = new Color(1, 1, 1, m_BonusScoreFade);
                Color BonusTextColourBG = new Color(0, 0, 0, m_BonusScoreFade);

                // Scale 1 + sin(π * pulse) * 0.5: it grows to 1.5 at pulse 0.5 and settles back to
                // 1 at pulse 1.
                float BonusScale = kBonusNormalScale + (float)Math.Sin(m_BonusScorePulse * Math.PI) * (kBonusPulseScale);
                spriteBatch.DrawString(m_PopupFont, m_BonusScoreText, kBonusTextPos + new Vector2(1, 1), BonusTextColourBG, 0, 0.5f * m_PopupFont.MeasureString(m_BonusScoreText), BonusScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(m_PopupFont, m_BonusScoreText, kBonusTextPos, BonusTextColourFG, 0, 0.5f * m_PopupFont.MeasureString(m_BonusScoreText), BonusScale, SpriteEffects.None, 0);
            }

            if (m_Level.Win_WithXAttacks > 0)
            {
                Vector2 sz = m_HudFont.MeasureString(m_NumAttacksText);
                spriteBatch.DrawString(m_HudFont, m_NumAttacksText, kNumAttacksHudPos - new Vector2(0.5f * sz.X, 0.5f * sz.Y) + new Vector2(1, 1), Color.Black);
                spriteBatch.DrawString(m_HudFont, m_NumAttacksText, kNumAttacksHudPos - new Vector2(0.5f * sz.X, 0.5f * sz.Y), Color.White);
            }
            string Score = "SCORE:";
            Vector2 Size = m_HudFont.MeasureString(Score);
            // The origin at the full text width right-aligns each line on its HUD position, with a
            // black copy one pixel down-right as a shadow.
            spriteBatch.DrawString(m_HudFont, Score, kScoreTitleHudPos - new Vector2((Size.X), 0.5f * Size.Y) + new Vector2(1, 1), Color.Black);
            spriteBatch.DrawString(m_HudFont, Score, kScoreTitleHudPos - new Vector2((Size.X), 0.5f * Size.Y), Color.White);


            Size = m_HudFont.MeasureString(m_ScoreText);
            spriteBatch.DrawString(m_HudFont, m_ScoreText, kScoreHudPos - new Vector2((Size.X), 0.5f * Size.Y) + new Vector2(1, 1), Color.Black);
            spriteBatch.DrawString(m_HudFont, m_ScoreText, kScoreHudPos - new Vector2((Size.X), 0.5f * Size.Y), Color.White);


            spriteBatch.End();

            if (TransitionPosition > 0)
                ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        /// <summary>
        /// Level callback that draws the lanvavik machine sprite, the two skinned scientist models
        /// and, while the blaster is charging, the charge sprite near the scientist's hand.
        /// </summary>
        void DrawScientists(SpriteBatch spriteBatch, Matrix ViewMatrix, Matrix ProjectionMatrix, float DrawScale)
        {
            // Same world-to-pixel transform as in Draw, built from the level's view matrix.
            Matrix view = ViewMatrix * Matrix.CreateScale(1, -1, 1);
            Matrix trans = Matrix.Identity;
            Vector3 diff = view.Translation;
            diff.Z = 0;
            diff *= DrawScale;
            trans.Translation = diff;
            trans *= Matrix.CreateTranslation(640, 360, 0);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                       SpriteSortMode.Deferred,
                       SaveStateMode.None, trans);

            // Frame index is (int)(timer * 30) % 30. Example: timer 0.5 gives frame 15.
            int Index = (int)(m_LanvaVikMachineAnimTimer * m_LanvaVikMachineTextures.Length) % m_LanvaVikMachineTextures.Length;
            Rectangle Tex = m_LanvaVikMachineTextures[Index];
            // The origin at the bottom centre stands the machine on the world origin, at zoom /
            // 6.4 scale.
            spriteBatch.Draw(m_Sprites.Texture, Vector2.Zero, Tex, Color.White, 0, new Vector2(0.5f * Tex.Width, Tex.Height),
                DrawScale / kBaseDrawScale, SpriteEffects.None, 0);

            spriteBatch.End();

            // Depth testing and writing are turned on for the 3D models, then culling is turned
            // off again afterwards for the sprites that follow.
            ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            ScreenManager.GraphicsDevice.RenderState.DepthBufferEnable = true;
            ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            m_ModelView.SetValue(ViewMatrix);
            m_ModelProjection.SetValue(ProjectionMatrix);

            m_ModelEffect.Begin();
            m_ModelEffect.CurrentTechnique.Passes[0].Begin();

            // Both models draw through the same State, which starts with nothing recorded as
            // bound.
            SkinnedModel.SkinnedModel.CurrentRenderState State = new SkinnedModel.SkinnedModel.CurrentRenderState();
            State.CurrentIB = null;
            State.CurrentVB = null;
            State.StreamOffset = -1;
            State.VertexStride = -1;
            State.VertexDecl = null;

            m_ScientistModel.Draw(m_ModelEffect, m_ModelBones, m_ModelGlow, ScreenManager.GraphicsDevice, ref State);
            m_DrDenaliModel.Draw(m_ModelEffect, m_ModelBones, m_ModelGlow, ScreenManager.GraphicsDevice, ref State);

            m_ModelEffect.CurrentTechnique.Passes[0].End();
            m_ModelEffect.End();

            ScreenManager.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            ScreenManager.GraphicsDevice.RenderState.CullMode = CullMode.None;

            float fKBlastCharge = m_Level.GetKineticBlasterChargeAmount();
            if (fKBlastCharge < 1)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                                    SpriteSortMode.Deferred,
                                    SaveStateMode.None, trans);

                Matrix[] boneTransforms = m_ScientistModel.AnimPlayer.GetWorldTransforms();

                int HandSocket = 17;

                Vector3 KBlastPos = Vector3.Zero;
                // Takes the position of bone 17's world transform and applies a fixed offset to
                // place the charge sprite.
                KBlastPos = Vector3.Transform(KBlastPos, boneTransforms[HandSocket]);
                KBlastPos.X += 1.5f;
                KBlastPos.Y -= 26.5f;

                //Size
                float SizeTarget = 1;
                float AlphaTarget = 1;

                // Charge up to 0.25 fades the sprite in (alpha = charge / 0.25). Above that it
                // shrinks to nothing at full charge. Example: charge 0.625 gives size 1 - 0.375 /
                // 0.75 = 0.5.
                if (fKBlastCharge > 0.25f)
                {
                    float fChargeAmount = fKBlastCharge - 0.25f;
                    SizeTarget = 1 - fChargeAmount / (1 - 0.25f);
                }
                else
                {
                    AlphaTarget = fKBlastCharge / 0.25f;
                }

                spriteBatch.Draw(m_Sprites.Texture, new Vector2(KBlastPos.X, KBlastPos.Y) * DrawScale, m_KineticBlasterChargeSprite, new Color(1, 1, 1, AlphaTarget), 0, 
                    new Vector2(0.5f * m_KineticBlasterChargeSprite.Width, 0.5f * m_KineticBlasterChargeSprite.Height), (SizeTarget * DrawScale) / kBaseDrawScale,
                    SpriteEffects.None, 0);


                spriteBatch.End();
            }
        }
        /// <summary>
        /// Records the next state and prepares it. Leaving DraggingConnector cleans up the dragged
        /// connector, and on a finished level the per-state setup is skipped while the state is
        /// still recorded.
        /// </summary>
        public void SetPlayState(PlayState NewState)
        {
            m_NextPlayState = NewState;
            // Any request other than DraggingConnector ends a pending drag, even one made in the
            // same frame the connector was created.
            if (m_NextPlayState != PlayState.DraggingConnector
                && m_DraggingConnector != null)
            {
                CleanupDraggingConnectorBody();
                m_DraggingConnector = null;
            }
            if (m_Level != null)
            {
                if (m_Level.LevelCompleted
                    || m_Level.LevelFailed)
                {
                    return;//Don't start anything
                }
            }
            switch (m_NextPlayState)
            {
                default:
                    break;
                case PlayState.SelectingConnector:
                    m_CurrentlySelectedConnector = 0;
                    break;
                case PlayState.SelectingObject:
                    // Picks the first non-empty slot. With no items at all the request becomes
                    // Main.
                    m_CurrentlySelectedObject = 0;

                    while (m_CurrentlySelectedObject < NewtonLevel.Level.kMaxObjectsAvailable
                       && m_Level.AvailableObjects[m_CurrentlySelectedObject] == null)
                    {
                        m_CurrentlySelectedObject++;
                    }

                    if (m_CurrentlySelectedObject == NewtonLevel.Level.kMaxObjectsAvailable)
                    {
                        m_CurrentlySelectedObject = 0;
                        m_NextPlayState = PlayState.Main;
                    }

                    break;
                case PlayState.DraggingConnector:
                    // m_DraggingConnector must already be set when this state is requested. Heavy
                    // drag is added only when the start is a level object that is not tied to
                    // anything static.
                    if (m_DraggingConnector.Path.ConnectedBody1 != null)
                    {
                        List<Geom>Geoms = m_DraggingConnector.Path.ConnectedBody1.Tag as List<Geom>;
                        if (Geoms != null)
                        {
                            GameLevelObject LevelObject = Geoms[0].Tag as GameLevelObject;
                            if (LevelObject != null)
                            {
                                if (!m_Level.IsConnectedToStaticObject(m_DraggingConnector))
                                {
                                    foreach (Body b in m_DraggingConnector.Path.Bodies)
                                    {
                                        b.LinearDragCoefficient = kDraggingConnectorDragCoefficient;
                                    }
                                }
                                LevelObject.SetDragged(true);
                            }
                        }
                    }
                    // The last path body becomes the static drag handle that
                    // UpdateDraggingConnector moves.
                    m_DraggingConnectorCursorBody = m_DraggingConnector.Path.Bodies[m_DraggingConnector.Path.Bodies.Count - 1];
                    m_DraggingConnectorCursorBody.IsStatic = true;

                    // Without a live start body there is nothing to drag, so the connector is
                    // cleaned up and the request becomes Main.
                    if (m_DraggingConnector.Path.ConnectedBody1 == null
                        || m_DraggingConnector.Path.ConnectedBody1.IsDisposed)
                    {
                        if (m_DraggingConnector != null)
                        {
                            CleanupDraggingConnectorBody();
                            m_DraggingConnector = null;
                            m_NextPlayState = PlayState.Main;
                        }
                    }
                    else
                    {
                        // The handle's allowed radius and centre come from the nearest static
                        // attachment and are fixed for the whole drag.
                        m_DraggingConnectorMaxDragDistance = m_Level.GetMinimumDistanceToStaticConnectedObject(m_DraggingConnector, ref m_DraggingConnectorCentrePoint);
                    }
                    break;
            }
        }
        public void PlayActivateAnim()
        {
            // StartClip switches immediately, and the ButtonPushFinished event returns the
            // scientist to Idle.
            m_ScientistModel.AnimPlayer.StartClip(m_ScientistModel.AnimPlayer.SkinningData.AnimationClips["PushButton"]);
        }
        void ScientistPushButtonAnimDone(string AnimName)
        {
            m_ScientistModel.AnimPlayer.StartClip(m_ScientistModel.AnimPlayer.SkinningData.AnimationClips["Idle"]);
        }

        /// <summary>
        /// Some level sounds share a cue, for example the powerup using the machine ambient and the
        /// connector snap using a throw sound. LevelComplete has no entry, so PlaySound only fades
        /// the music for it.
        /// </summary>
        void SetupSoundMap()
        {
            m_SFXMap[SoundType.Censored_01] = AudioComponent.SFX.Censored_01;
            m_SFXMap[SoundType.ConnectorJoin] = AudioComponent.SFX.Connect;
            m_SFXMap[SoundType.Explosion] = AudioComponent.SFX.Explosion_01;
            m_SFXMap[SoundType.Impact_01] = AudioComponent.SFX.Impact_01;
            m_SFXMap[SoundType.Impact_02] = AudioComponent.SFX.Impact_02;
            m_SFXMap[SoundType.Impact_03] = AudioComponent.SFX.Impact_03;
            m_SFXMap[SoundType.Impact_04] = AudioComponent.SFX.Impact_04;
            m_SFXMap[SoundType.Impact_05] = AudioComponent.SFX.Impact_05;
            m_SFXMap[SoundType.Impact_06] = AudioComponent.SFX.Impact_06;
            m_SFXMap[SoundType.Impact_07] = AudioComponent.SFX.Impact_07;
            m_SFXMap[SoundType.Impact_08] = AudioComponent.SFX.Impact_08;
            m_SFXMap[SoundType.Impact_09] = AudioComponent.SFX.Impact_09;
            m_SFXMap[SoundType.Impact_11] = AudioComponent.SFX.Impact_11;
            m_SFXMap[SoundType.Impact_12] = AudioComponent.SFX.Impact_12;
            m_SFXMap[SoundType.Impact_13] = AudioComponent.SFX.Impact_13;
            m_SFXMap[SoundType.Impact_14] = AudioComponent.SFX.Impact_14;
            m_SFXMap[SoundType.Impact_15] = AudioComponent.SFX.Impact_15;
            m_SFXMap[SoundType.Impact_16] = AudioComponent.SFX.Impact_16;
            m_SFXMap[SoundType.Impact_17] = AudioComponent.SFX.Impact_17;
            m_SFXMap[SoundType.Impact_Bear] = AudioComponent.SFX.Impact_Bear;
            m_SFXMap[SoundType.Impact_Coconut] = AudioComponent.SFX.Impact_Coconut;
            m_SFXMap[SoundType.Impact_Crab] = AudioComponent.SFX.Impact_Crab;
            m_SFXMap[SoundType.Impact_Ice] = AudioComponent.SFX.Impact_Ice;
            m_SFXMap[SoundType.Impact_Log] = AudioComponent.SFX.Impact_Log;
            m_SFXMap[SoundType.Impact_Log2] = AudioComponent.SFX.Impact_Log2;
            m_SFXMap[SoundType.Lift_Old] = AudioComponent.SFX.Lift_Old;
            m_SFXMap[SoundType.Lift] = AudioComponent.SFX.Lift;
            m_SFXMap[SoundType.Monster_attack_01] = AudioComponent.SFX.Monster_attack_01;
            m_SFXMap[SoundType.Monster_attack_02] = AudioComponent.SFX.Monster_attack_02;
            m_SFXMap[SoundType.Monster_attack_03] = AudioComponent.SFX.Monster_attack_03;
            m_SFXMap[SoundType.Monster_flung_01] = AudioComponent.SFX.Monster_flung_01;
            m_SFXMap[SoundType.Monster_flung_02] = AudioComponent.SFX.Monster_flung_02;
            m_SFXMap[SoundType.Monster_Groan_01] = AudioComponent.SFX.Monster_Groan_01;
            m_SFXMap[SoundType.Monster_Groan_02] = AudioComponent.SFX.Monster_Groan_02;
            m_SFXMap[SoundType.Monster_Groan_03] = AudioComponent.SFX.Monster_Groan_03;
            m_SFXMap[SoundType.Monster_Groan_04] = AudioComponent.SFX.Monster_Groan_04;
            m_SFXMap[SoundType.Monster_slice_01] = AudioComponent.SFX.Monster_slice_01;
            m_SFXMap[SoundType.Monster_slice_02] = AudioComponent.SFX.Monster_slice_02;
            m_SFXMap[SoundType.Monster_slice_03] = AudioComponent.SFX.Monster_slice_03;
            m_SFXMap[SoundType.Monster_slice_04] = AudioComponent.SFX.Monster_slice_04;
            m_SFXMap[SoundType.Monster_slice_05] = AudioComponent.SFX.Monster_slice_05;
            m_SFXMap[SoundType.Monster_squash_01] = AudioComponent.SFX.Monster_squash_01;
            m_SFXMap[SoundType.Monster_squash_02] = AudioComponent.SFX.Monster_squash_02;
            m_SFXMap[SoundType.Monster_squash_03] = AudioComponent.SFX.Monster_squash_03;
            m_SFXMap[SoundType.Monster_squash_04] = AudioComponent.SFX.Monster_squash_04;
            m_SFXMap[SoundType.Monster_squash_05] = AudioComponent.SFX.Monster_squash_05;
            m_SFXMap[SoundType.Monster_squash_06] = AudioComponent.SFX.Monster_squash_06;
            m_SFXMap[SoundType.Monster_squash_07] = AudioComponent.SFX.Monster_squash_07;
            m_SFXMap[SoundType.Lanvavik_machine_ambient] = AudioComponent.SFX.Lanvavik_machine_ambient;
            m_SFXMap[SoundType.Spear_throw_01] = AudioComponent.SFX.Spear_throw_01;
            m_SFXMap[SoundType.Spear_throw_02] = AudioComponent.SFX.Spear_throw_02;
            m_SFXMap[SoundType.Spring] = AudioComponent.SFX.Spring;
            m_SFXMap[SoundType.LanvaVikPowerUp] = AudioComponent.SFX.Lanvavik_machine_ambient;
            m_SFXMap[SoundType.EnemySpawn] = AudioComponent.SFX.Moster_spawn;
            m_SFXMap[SoundType.LanvaVikHit] = AudioComponent.SFX.LanvaVik_Impact;
            m_SFXMap[SoundType.ConnectorSnap] = AudioComponent.SFX.Spear_throw_01;
            m_SFXMap[SoundType.LanvaVikHitPortal] = AudioComponent.SFX.Monster_portalpop_01;
            m_SFXMap[SoundType.LanvaVikHitEnemy] = AudioComponent.SFX.Monster_OS_pop_01;
            m_SFXMap[SoundType.Laser1] = AudioComponent.SFX.Laser1;
            m_SFXMap[SoundType.Laser2] = AudioComponent.SFX.Laser2;
            m_SFXMap[SoundType.ComputerUse] = AudioComponent.SFX.Computer_use;
            m_SFXMap[SoundType.BonusKill2] = AudioComponent.SFX.BonusKill2;
            m_SFXMap[SoundType.BonusKill3] = AudioComponent.SFX.BonusKill3;
            m_SFXMap[SoundType.BonusKill4] = AudioComponent.SFX.BonusKill4;
            m_SFXMap[SoundType.BonusKill5] = AudioComponent.SFX.BonusKill5;
            m_SFXMap[SoundType.StrongKill] = AudioComponent.SFX.HardKill;
            m_SFXMap[SoundType.Highscore] = AudioComponent.SFX.HighScore;
        }


        /// <summary>
        /// Level sound callback. It fades music for a level complete, shows popup text for bonus
        /// kills and plays the mapped cue, either fire-and-forget on channel 0 or tracked on a
        /// numbered channel.
        /// </summary>
        void PlaySound(SoundType SFX, bool UsePosition, Vector2 Position, float Volume, int ChannelID)
        {
            NewtonGame game = (NewtonGame)this.ScreenManager.Game;
            if (SFX == SoundType.LevelComplete)
            {
                game.Audio.FadeMusicOut("Level Complete");
            }

            // Bonus kills 2 to 5 show popup entries 0 to 3 before their sound plays.
            switch (SFX)
            {
                case SoundType.BonusKill2:
                    ShowPowerupText(0);
                    break;
                case SoundType.BonusKill3:
                    ShowPowerupText(1);
                    break;
                case SoundType.BonusKill4:
                    ShowPowerupText(2);
                    break;
                case SoundType.BonusKill5:
                    ShowPowerupText(3);
                    break;
                default:
                    break;
            }
            if (m_SFXMap.ContainsKey(SFX))
            {
                // On a numbered channel the previous instance is stopped and dropped first, so
                // sounds on one channel never overlap.
                if (ChannelID != 0 && m_SFXChannels.ContainsKey(ChannelID) && m_SFXChannels[ChannelID] != null)
                {
                    if (m_SFXChannels[ChannelID].State == SoundState.Playing)
                    {
                        m_SFXChannels[ChannelID].Stop();
                    }
                    m_SFXChannels[ChannelID] = null;
                }
                if (ChannelID != 0)
                {
                    SoundEffectInstance newSFX;
                    if (UsePosition)
                    {
                        newSFX = game.Audio.PlayCue(m_SFXMap[SFX], Position, Volume);
                    }
                    else
                    {
                        newSFX = game.Audio.PlayCue(m_SFXMap[SFX], Volume);
                    }
                    m_SFXChannels[ChannelID] = newSFX;
                }
                else
                {
                    if (UsePosition)
                    {
                        game.Audio.PlayCueNoReturn(m_SFXMap[SFX], Position, Volume);
                    }
                    else
                    {
                        game.Audio.PlayCueNoReturn(m_SFXMap[SFX], Volume);
                    }
                }
            }
        }

        /// <summary>
        /// Fades all popups first and then shows the chosen one, so only one stays up.
        /// </summary>
        void ShowPowerupText(int Index)
        {
            foreach (PopupPowerupText CurrentText in m_PopupText)
            {
                CurrentText.FadeOut();
            }
            m_PopupText[Index].Show(); 
        }

        /// <summary>
        /// Tutorials exist only for location 0, levels 0 to 2, and only when tutorials are enabled.
        /// </summary>
        void SetupTutorials()
        {
            if(!((NewtonGame)this.ScreenManager.Game).TutorialsEnabled)
            {
                return;
            }
            if (m_Location == 0)
            {
                if (m_LevelIndex == 0)
                {
                    SetupTutorial1();
                }
                else if (m_LevelIndex == 1)
                {
                    SetupTutorial2();
                }
                else if (m_LevelIndex == 2)
                {
                    SetupTutorial3();
                }
            }
        }

        /// <summary>
        /// Queues the tutorials for location 0, level 0. Each becomes eligible when its conditions
        /// hold, and those with PauseLevel freeze the level while shown. The TutorialPause ones
        /// also wait for the player to push or snap a given item.
        /// </summary>
        void SetupTutorial1()
        {
            // Intro
            Tutorial CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Did you read all that? Well I'll help you along for a bit. Just go into the options if you want me to shut up."));
            CurrentTutorial.AddCondition(new TimeoutCondition(1));
            m_Tutorials.AddTutorial(CurrentTutorial);
            // Introduce the spring
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Who left that there? Someone could hurt themselves."));
            CurrentTutorial.AddCondition(new ZombieActivateSpringCondition(m_Level));
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
            
            // Pushing objects
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Press A to push objects. Let gravity do the part that hurts."));
            CurrentTutorial.AddCondition(new NumberZombiesSpawnedCondition(m_Level, 2, 4));
            CurrentTutorial.AddCondition(new TimeoutCondition(3));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitPushObject(m_Level, 4, this), true, true);
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);

            // Snapping ropes
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "This looks dangerous. Press A to snap the rope to make sure."));
            CurrentTutorial.AddCondition(new ZombieWithinXRangeCondition(m_Level, 200));
            CurrentTutorial.AddCondition(new RopeIntactCondition(m_Level, 0, false));
            CurrentTutorial.AddCondition(new RopeIntactCondition(m_Level, 1, true));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitSnapRope(m_Level, 1, this), true, true);
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);

            // Pushing the log
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "This log is in the way. Press A to push it and give it to that monster."));
            CurrentTutorial.AddCondition(new ZombieWithinXRangeCondition(m_Level, 130));
            RopeIntactCondition ropeCondition = new RopeIntactCondition(m_Level, 1, false);
            ropeCondition.TrueValue = false;
            CurrentTutorial.AddCondition(ropeCondition);
            CurrentTutorial.AddCondition(new GameObjectExistsCondition(m_Level, 3));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitPushObject(m_Level, 3, this), true, true);
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
            
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Looks like they want more. Press X to select an item and A to place it. Then A to give it to them."));
            GameObjectExistsCondition objectExistsCondition = new GameObjectExistsCondition(m_Level, 3);
            objectExistsCondition.TrueValue = false;
            CurrentTutorial.AddCondition(objectExistsCondition);
            ropeCondition = new RopeIntactCondition(m_Level, 1, false);
            ropeCondition.TrueValue = false;
            CurrentTutorial.AddCondition(ropeCondition);
            CurrentTutorial.AddCondition(new ZombieWithinXRangeCondition(m_Level, 130));
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
        }
        /// <summary>
        /// Queues the tutorials for location 0, level 1. Each step after the second waits on
        /// LastTutorialShownCondition for the one before, so they run in strict order. Highlight
        /// rectangles mark world areas for the rope steps.
        /// </summary>
        void SetupTutorial2()
        {
            // Intro
            Tutorial CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Now it's time to stop playing with other peoples toys and build your own"));
            CurrentTutorial.AddCondition(new TimeoutCondition(1));
            m_Tutorials.AddTutorial(CurrentTutorial);

            // Rope mode
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "This looks like a nice place to start. Press B to select Rope mode"));
            CurrentTutorial.AddCondition(new TimeoutConditionWithDest(2, new Vector2(35, 6) * 10));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitSelectRopeMode(this), true, false);
            m_Tutorials.AddTutorial(CurrentTutorial);
            Tutorial LastTutorial = CurrentTutorial;
            
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Now press A over the block to place the start of the rope."));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitStartRope(this, m_Level, false), false, false);
            CurrentTutorial.HighlightArea = new Rectangle(320, 100, 40, 10);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Now drag the curser down into the blue zone and press A to set the length"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitEndRope(this, m_Level), false, false);
            CurrentTutorial.HighlightArea = new Rectangle(320, 20, 40, 20);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Wow. A rope. Not much use on its own. Press X to select an object"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitSelectObjectMode(this, m_Level), false, false);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Now press A over the bottom end of the rope to attach the object"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitAttachObject(this, m_Level), false, false);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Super. A dangly thing. Press B to select a rope and then A over the object to connect it."));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitSelectRopeMode(this), true, false);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitStartRope(this, m_Level, true), false, false);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Now move the cursor to the area and press A to confirm the length"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitEndRope(this, m_Level), false, false);
            CurrentTutorial.HighlightArea = new Rectangle(280, 20, 30, 20);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "This time we can drag it. Move the cursor up to the blue highlighted block and press A"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitConnectRopeToBlock(this, m_Level), false, false);
            CurrentTutorial.HighlightArea = new Rectangle(220, 80, 50, 10);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Look at that. You dragged it and pinned it. Well done. Now cut that rope with A whenever you like"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            m_Tutorials.AddTutorial(CurrentTutorial);
        }

        /// <summary>
        /// Queues the tutorials for location 0, level 2. They alternate between a step that waits
        /// for lanvavik mode and a follow-up that waits for the throw, each linked to the previous
        /// step by LastTutorialShownCondition.
        /// </summary>
        void SetupTutorial3()
        {
            // Tell player how to use
            Tutorial CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "Press Y to activate lanvavik then move the cursor over that monster and press A"));
            CurrentTutorial.AddCondition(new NumberZombiesSpawnedCondition(m_Level, 1, -1));
            CurrentTutorial.AddCondition(new TimeoutCondition(1));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitSelectLanvaVikMode(m_Level, this), true, true);
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
            Tutorial LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitThrowLanvaVik(m_Level, this), false, true);
            CurrentTutorial.PauseLevel = true;
            CurrentTutorial.HighlightArea = new Rectangle(345, 0, 20, 20);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            // Now tell them how to use it properly
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "We need to destroy that portal. Throw a bottle at it."));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.AddCondition(new TimeoutCondition(5));
            CurrentTutorial.AddCondition(new PortalExistsCondition(this, m_Level));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitSelectLanvaVikMode(m_Level, this), true, true);
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitThrowLanvaVik(m_Level, this), false, true);
            CurrentTutorial.PauseLevel = true;
            CurrentTutorial.HighlightArea = new Rectangle(350, 25, 30, 45);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            // Now ask to create a new bubble
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "It's blocked but you've created a fresh bubble. Create another fresh bubble over here"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.AddCondition(new TimeoutConditionWithDest(4, new Vector2(-16f, -1) * 10));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitSelectLanvaVikMode(m_Level, this), true, true);
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitThrowLanvaVik(m_Level, this), false, true);
            CurrentTutorial.PauseLevel = true;
            CurrentTutorial.HighlightArea = new Rectangle(-180, 10, 30, 10);
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, "You can't build anything unless this bubble is connected to the main one but you can activate that spring"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.AddCondition(new GameObjectExistsCondition(m_Level, 0));
            CurrentTutorial.AddCondition(new TimeoutConditionWithDest(4, new Vector2(-16.5f, 0) * 10));
            CurrentTutorial.TutorialPause = new TutorialPause(new PauseWaitPushObject(m_Level, 0, this), true, true);
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
            LastTutorial = CurrentTutorial;

            // Wrap up
            CurrentTutorial = new Tutorial();
            CurrentTutorial.AddSpeechLine(new LevelData.SpeechLine(false, 
                "You can also activate this bomb. Do it and then throw a bottle onto the portal"));
            CurrentTutorial.AddCondition(new LastTutorialShownCondition(LastTutorial));
            CurrentTutorial.AddCondition(new TimeoutCondition(2));
            CurrentTutorial.AddCondition(new GameObjectExistsCondition(m_Level, 1));
            CurrentTutorial.PauseLevel = true;
            m_Tutorials.AddTutorial(CurrentTutorial);
        }

        /// <summary>
        /// Only one tutorial runs at a time: a new one is fetched only while no pause is pending.
        /// Starting it saves the current camera as the pan start and takes the tutorial's
        /// destination and highlight.
        /// </summary>
        void UpdateTutorials(float DeltaTime)
        {
            if (m_TutorialPause == null)
            {
                Tutorial Tutorial = m_Tutorials.GetNextTutorialToShow(DeltaTime);
                if (Tutorial != null)
                {
                    PlayTutorial(Tutorial);
                    m_TutorialCameraPos1 = m_CurrentLookAtPos;
                    m_TutorialCameraPos2 = Tutorial.CameraDestination;
                    m_TutorialCameraPanTime = 0;
                    m_TutorialHighlight = Tutorial.HighlightArea;
                }
            }
        }
        void PlayTutorial(Tutorial TutorialToPlay)
        {
            // Tutorials without speech, such as the throw follow-ups, open no popup and only
            // install their pause.
            if (TutorialToPlay.SpeechLines.Count > 0)
            {
                ScreenManager.AddScreen(new TutorialPopup(m_Sprites, TutorialToPlay.SpeechLines), ControllingPlayer);
            }
            m_TutorialPause = TutorialToPlay.TutorialPause;
            m_TutorialHasPausedLevel = TutorialToPlay.PauseLevel;
            // A pause that asks for a reset returns the player to Main mode first.
            if (m_TutorialPause != null && m_TutorialPause.ResetMode)
            {
                SetPlayState(PlayState.Main);
            }
        }

        /// <summary>
        /// Level callback drawing the highlight in the level's pixel space. The rectangle's X and Y
        /// are world units with Y at the bottom edge. Example at zoom 3.2: (320,100,40,10) becomes
        /// X 1024, W 128, H 32, and Y -320 - 32 = -352, covering world y 100..110. A one-pixel aqua
        /// border goes around it.
        /// </summary>
        void DrawTutorialHighlights(SpriteBatch SpriteBatch, Matrix ViewMatrix, float DrawScale)
        {
            if (m_TutorialHighlight != null)
            {
                Color drawColour = new Color(0, 100, 255, 128);
                Rectangle Area = m_TutorialHighlight.Value; 
                Area.X = (int)(Area.X * DrawScale);
                Area.Y = (int)(Area.Y * -DrawScale);
                Area.Width = (int)(Area.Width * DrawScale);
                Area.Height = (int)(Area.Height * DrawScale);
                Area.Y -= Area.Height;
                SpriteBatch.Draw(m_BlankTexture, Area, drawColour);

                Rectangle Top = new Rectangle(Area.X - 1, Area.Y - 1, Area.Width + 2, 1);
                Rectangle Bottom = new Rectangle(Area.X - 1, Area.Y + Area.Height, Area.Width + 2, 1);
                Rectangle Left = new Rectangle(Area.X - 1, Area.Y, 1, Area.Height);
                Rectangle Right = new Rectangle(Area.X + Area.Width, Area.Y, 1, Area.Height);
                drawColour = Color.Aqua;
                SpriteBatch.Draw(m_BlankTexture, Top, drawColour);
                SpriteBatch.Draw(m_BlankTexture, Bottom, drawColour);
                SpriteBatch.Draw(m_BlankTexture, Left, drawColour);
                SpriteBatch.Draw(m_BlankTexture, Right, drawColour);
            }
        }

        /// <summary>
        /// Drops every queued tutorial and clears the active pause, camera pan, level freeze and
        /// highlight, so play continues with no tutorial state.
        /// </summary>
        internal void StopTutorials()
        {
            m_Tutorials.Cleanup();

            m_TutorialCameraPos2 = null;
            m_TutorialCameraPanTime = 0;
            m_TutorialPause = null;
            m_TutorialHasPausedLevel = false;
            m_TutorialHighlight = null;
        }
    }
}
