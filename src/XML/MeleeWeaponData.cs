/*
 * Holds the stats for one melee weapon: name, description, weight, attack speed, a damage range
 * and a list of collision points, each as a plain property.
 */
using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework;

namespace SpaceGame.XML
{
    class MeleeWeaponData
    {
        private String _name;
        private String _description;
        private float _weight;
        private float _attackSpeed;
        private float _minDamage;
        private float _maxDamage;
        /// <summary>
        /// Stays null until assigned, and the setter keeps the caller's list object itself, so
        /// later changes to that list show through here.
        /// </summary>
        private List<Vector2> _collisionPoints;

        public String Name { get { return _name; } set { _name = value; } }
        public String Description { get { return _description; } set { _description = value; } }
        public float Weight { get { return _weight; } set { _weight = value; } }
        public float AttackSpeed { get { return _attackSpeed; } set { _attackSpeed = value; } }
        public float MinDamage { get { return _minDamage; } set { _minDamage = value; } }
        public float MaxDamage { get { return _maxDamage; } set { _maxDamage = value; } }
        public List<Vector2> CollisionPoints { get { return _collisionPoints; } set { _collisionPoints = value; } }
    }
}
