/*
 * Lists every named sound effect as one enum that object definitions draw from, for example when
 * they pick impact sounds. Members take implicit values counting up from 0 in declaration order.
 * Inserting or reordering a member therefore shifts the value of every member after it, and
 * anything that stores or indexes by the numeric value must stay in step with this order.
 */
using Microsoft.Xna.Framework;

namespace Object_Definitions
{
    public class Sounds
    {
        /// <summary>
        /// Censored_01 is 0 and ConnectorJoin is 1. Adding new members after LevelComplete leaves
        /// all existing values unchanged.
        /// </summary>
        public enum SoundType
        {
            Censored_01,

            ConnectorJoin,
            Explosion,
            Highscore,
            /// <summary>
            /// Impact_01 to Impact_17 form the generic impact pool shared by most objects. The
            /// named impacts after them are picked by particular objects, such as Impact_Log by the
            /// tree trunks and Impact_Coconut by the coconut.
            /// </summary>
            Impact_01,
            Impact_02,
            Impact_03,
            Impact_04,
            Impact_05,
            Impact_06,
            Impact_07,
            Impact_08,
            Impact_09,
            Impact_10,
            Impact_11,
            Impact_12,
            Impact_13,
            Impact_14,
            Impact_15,
            Impact_16,
            Impact_17,
            Impact_Bear,
            Impact_Coconut,
            Impact_Crab,
            Impact_Ice,
            Impact_Log,
            Impact_Log2,
            Lift_Old,
            Lift,
            Monster_attack_01,
            Monster_attack_02,
            Monster_attack_03,
            Monster_flung_01,
            Monster_flung_02,
            Monster_Groan_01,
            Monster_Groan_02,
            Monster_Groan_03,
            Monster_Groan_04,
            Monster_slice_01,
            Monster_slice_02,
            Monster_slice_03,
            Monster_slice_04,
            Monster_slice_05,
            Monster_squash_01,
            Monster_squash_02,
            Monster_squash_03,
            Monster_squash_04,
            Monster_squash_05,
            Monster_squash_06,
            Monster_squash_07,
            Lanvavik_machine_ambient,
            Spear_throw_01,
            Spear_throw_02,
            Spring,
            Button_click,
            PuffOfSmoke,
            ConnectorSnap,
            EnemySpawn,
            LanvaVikHit,
            LanvaVikPowerUp,
            LanvaVikFreshZone,
            LanvaVikDrDenali,
            LanvaVikScientist,
            LanvaVikHitEnemy,
            LanvaVikHitPortal,
            LanvaVikEnemyExplode,
            RagdollBoneBreak,
            BlockHitBlock,
            Laser1,
            Laser2,
            ComputerUse,
            BonusKill2,
            BonusKill3,
            BonusKill4,
            BonusKill5,
            StrongKill,
            LevelComplete
        }
    }
}
