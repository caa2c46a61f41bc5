/*
 * Holds a projectile's name and damage range as plain properties, filled through the setters after
 * the empty constructor.
 */
using System;

namespace SpaceGame.XML
{
    class ProjectileData
    {
        private String _name;
        private float _minDamage;
        private float _maxDamage;

        public String Name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// The setters store values unchanged, with no ordering check between MinDamage and
        /// MaxDamage.
        /// </summary>
        public float MinDamage {
            get { return _minDamage; }
            set { _minDamage = value; }
        }
        public float MaxDamage {
            get { return _maxDamage; }
            set { _maxDamage = value; }
        }

        public ProjectileData() {

        }

    }
}
