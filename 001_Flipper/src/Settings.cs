/*
 * Holds the game's tuning constants in one static class, so object code reads names such as
 * ROCKET_DEFAULT_TURN_SPEED instead of literals. Turret, for example, falls back to
 * ROCKET_DEFAULT_TURN_SPEED and ROCKET_DEFAULT_SPEED when no value is given. The const members are
 * compile-time values. The two direction vectors are static fields, because Vector2 cannot be
 * declared const.
 */
#region

using Microsoft.Xna.Framework;

#endregion

namespace Flipper
{
    public static class Settings
    {
        #region Consts for different game objects

        /// <summary>
        /// These are C# const values, so their numbers are copied into the code that uses them at
        /// compile time. After changing one, rebuild every project that refers to it, or the old
        /// value stays in that code.
        /// </summary>
        public const int SMALL_CONTAINER_CAPACITY = 20;
        public const int INVERTERS_WIDTH = 90;
        public const int INVERTERS_HEIGHT = 18;
        public const int GRAVITY_CHANGER_WIDTH = 40;
        public const int GRAVITY_CHANGER_HEIGHT = 40;
        public const int INVERTER_DEFAULT_CHARGE_TIME = 1000;
        public const int GRAVITY_BEAM_WIDTH = 400;

        public const int GRAVITY_BEAM_HEIGHT = 10;
        public const int GRAVITY_BEAM_DEFAULT_CHARGE_TIME = 400;
        public const float GRAVITY_BEAM_PLAYER_IMPULSE = 30f;
        public const float PLATFORMER_CAT_CHAR_LOCAL_GRAVITY = 3f;
        public const float PLATFORMER_CAT_CHAR_DEFAULT_JUMP_FORCE = 5;
        public const float PLATFORMER_CAT_FALLING_ACCELERATION = 3f;
        public const float PLATFORMER_CAT_JUMP_ACCELERATION = 3f;
        public const float BAT_ATTACKING_VELOCITY = 15f;
        public const float BAT_RECOVER_VELOCITY = -7f;
        public const float BAT_AWAKE_DETECTION_DISTANCE = 350f; // how close does the player need to be for the bat to etack him
        public const float BAT_ATTACK_DETECTION_DISTANCE = 100f;
        public const float FROG_JUMP_VELOCITY = -22f;
        public const float FROG_GRAVITY_ACCELERATION = 40f;
        public const int FROG_WAITING_TIME = 1000;
        public const int EXPLOSION_PLANT_DEFAULT_NUMBER_OF_BULLETS = 20;
        public const int EXPLOSION_PLANT_DEFAULT_TIME_BETWEEN_BULLETS = 2000;
        public const int EXPLOSION_PLANT_DEFAULT_BULLET_SPEED = 10;
        public const int CANNON_DEFAULT_NUMBER_OF_BULLETS = 10;
        public const int CANNON_DEFAULT_TIME_BETWEEN_BULLETS = 2000;
        public const int CANNON_DEFAULT_BULLET_SPEED = 10;
        public const int JUMPING_MINE_DEFAULT_NUMBER_OF_BULLETS = 20;
        public const int JUMPING_MINE_DEFAULT_TIME_BETWEEN_BULLETS = 2000;
        public const int JUMPING_MINE_DEFAULT_BULLET_SPEED = 10;
        public const int BULLET_DEFAULT_SPEED = 8;
        public const int BULLET_TIME_TO_LIVE = 10;
        /// <summary>
        /// Turret writes this value to the editor and to XML whenever no turn speed has been set on
        /// the instance.
        /// </summary>
        public const float ROCKET_DEFAULT_TURN_SPEED = 0.02f;
        public const float ROCKET_DEFAULT_SPEED = 10f;
        public const int MUSHROOM_WIDTH = 200;
        public const int MUSHROOM_HEIGHT = 20;
        public const int MUSHROOM_JUMP_MAXSPEEDY = 50;
        public const float MUSHROOM_JUMP_FORCE_MULTIPLIER = 3f;
        public const float MUSHROOM_JUMP_FORCE_MULTIPLIER_JUMP_PRESSED = 4f;
        public const float MUSHROOM_WAIT_TIME = 0.2f;
        public const int MUSHROOM_COLLIDER_OFFSET = -100;
        public const float BALLLOON_JUMP_MAXSPEEDY = 200f;
        public const float BALLLOON_JUMP_SPEED = 40f;
        public const int SPIKEY_WALL_JITERING_OFFSET = 3;
        public const int SPIKEY_WALL_SWITCHING_WAIT_TIME = 1400;
        public const int SPIKEY_WALL_JITERING_START_TIME = 700;
        public const int SMOKE_CUBE_TIME_TO_DISSOLVE = 300;
        public const int SMOKE_CUBE_TIME_UNTIL_FALL = 250;
        public const float SPIKEY_ATTACKING_VELOCITY = 14f;
        public const float SPIKEY_ACTIVATE_DETECTION_DISTANCE = 900f; // how close does the player need to be for the spikey to etack him
        public const float SPIKEY_ATTACK_DETECTION_DISTANCE = 700f;
        public const float SPIKEY_MAX_ACCELERATION = 3f;
        public const float SPIKEY_MIN_ACCELERATION = 1f;
        public const float SPIKEY_ACCELERATION_STEP = 0.8f;

        #endregion

        #region Consst for game characters

        /// <summary>
        /// Unlike the constants above, these fields are neither const nor readonly, so any code can
        /// reassign them at run time. Because Vector2 is a struct, reading one gives a copy, and
        /// changing that copy leaves the stored field unchanged.
        /// </summary>
        public static Vector2 DIRECTION_FIELD_LEFT = new Vector2(0.5f, 1);
        public static Vector2 DIRECTION_FIELD_RIGHT = new Vector2(1.5f, 1);

        #endregion
    }
}
