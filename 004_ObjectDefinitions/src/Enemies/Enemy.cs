/*
 * Abstract base for enemy definitions, plus a registry that builds one instance of each concrete
 * enemy type keyed by its ID. Subclasses supply the physics body, model name and movement
 * behaviour. The base picks death and attack sounds at random from fixed sets, using a single
 * Random shared by all enemies.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics;

namespace Object_Definitions.Enemies
{
    public abstract class Enemy : ObjectDefinition
    {
        /// <summary>
        /// Movement modes an enemy reports through GetBehaviour.
        /// </summary>
        public enum Behaviour
        {
            Walk,
            Fly,
            Hop,
            Run,
            BossWalk
        }

        public Enemy(string Name)
            : base(Name)
        {
        }

        /// <summary>
        /// The indexer is used rather than Add, so a second enemy with the same ID replaces the
        /// first instead of throwing.
        /// </summary>
        private static void RegisterEnemy(Dictionary<int, Enemy> Enemies, Enemy NewEnemy)
        {
            Enemies[NewEnemy.ID] = NewEnemy;
        }

        /// <summary>
        /// Builds a new dictionary with fresh instances on every call. An enemy type is only
        /// available once it is registered here.
        /// </summary>
        public static Dictionary<int, Enemy> GetEnemyTypes()
        {
            // Add to this list for all enemy types
            Dictionary<int, Enemy> Enemies = new Dictionary<int, Enemy>();
            RegisterEnemy(Enemies, new Zombie());
            RegisterEnemy(Enemies, new Flyer());
            RegisterEnemy(Enemies, new Hopper());
            RegisterEnemy(Enemies, new Runner());
            return Enemies;
        }

        public abstract Body Instantiate(PhysicsSimulator Simulator);

        public abstract string GetModelName();

        public abstract Behaviour GetBehaviour();

        #region Audio
        /// <summary>
        /// Static, so every Enemy subclass draws its sound picks from the same sequence.
        /// </summary>
        static Random Rand = new Random();

        /// <summary>
        /// Rand.Next(4) returns 0 to 3, matching the four entries. The bound must equal the array
        /// size, or entries are skipped or an index error is thrown.
        /// </summary>
        public virtual Sounds.SoundType GetNormalDeathSound()
        {
            return new Sounds.SoundType[4]
            {
                Sounds.SoundType.Monster_Groan_01,
                Sounds.SoundType.Monster_Groan_02,
                Sounds.SoundType.Monster_Groan_03,
                Sounds.SoundType.Monster_Groan_04
            }[Rand.Next(4)];
        }

        /// <summary>
        /// Next(5) covers indexes 0 to 4 of the five slice sounds.
        /// </summary>
        public virtual Sounds.SoundType GetSliceDeathSound()
        {
            return new Sounds.SoundType[5]
            {
                Sounds.SoundType.Monster_slice_01,
                Sounds.SoundType.Monster_slice_02,
                Sounds.SoundType.Monster_slice_03,
                Sounds.SoundType.Monster_slice_04,
                Sounds.SoundType.Monster_slice_05
            }[Rand.Next(5)];
        }

        /// <summary>
        /// Next(7) covers indexes 0 to 6 of the seven squash sounds.
        /// </summary>
        public virtual Sounds.SoundType GetSquashDeathSound()
        {
            return new Sounds.SoundType[7]
            {
                Sounds.SoundType.Monster_squash_01,
                Sounds.SoundType.Monster_squash_02,
                Sounds.SoundType.Monster_squash_03,
                Sounds.SoundType.Monster_squash_04,
                Sounds.SoundType.Monster_squash_05,
                Sounds.SoundType.Monster_squash_06,
                Sounds.SoundType.Monster_squash_07
            }[Rand.Next(7)];
        }

        /// <summary>
        /// Next(2) picks either of the two flung sounds with equal chance.
        /// </summary>
        public virtual Sounds.SoundType GetThrownDeathSound()
        {
            return new Sounds.SoundType[2] 
            {
                Sounds.SoundType.Monster_flung_01,
                Sounds.SoundType.Monster_flung_02
            }[Rand.Next(2)];
        }

        /// <summary>
        /// Next(3) gives 0, 1 or 2, and the default branch handles 2, so each attack sound has a
        /// one-in-three chance.
        /// </summary>
        public virtual Sounds.SoundType GetAttackSound()
        {
            switch (Rand.Next(3))
            {
                case 0:
                    return Sounds.SoundType.Monster_attack_01;
                case 1:
                    return Sounds.SoundType.Monster_attack_02;
                default:
                    return Sounds.SoundType.Monster_attack_03;
            }
        }
        #endregion
    }
}
