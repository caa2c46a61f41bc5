/*
 * Holds the data for one segment of a tree: rotation in degrees plus a cached radian copy,
 * position, bounds, width, a taper flag, and health that starts at 1.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SpaceGame.Items;
using SpaceGame.Utils;
using SpaceGame.Entities.Items;
using SpaceGame.Entities.Items.Materials;
using Demina;
using SpaceGame.Entities;

namespace SpaceGame.Background
{
    class TreeSegment
    {
        public int _Id;
        public float _rotation;
        public float _rotationRad;
        public Vector2 _position;
        public Rectangle _bounds;
        public int _width;
        public float _health = 1f;
        public bool _tapered;

        public GrowingPlant _tree;

        /// <summary>
        /// The Tree argument is stored in a GrowingPlant field, so Tree must convert to
        /// GrowingPlant. Each segment takes the next id from the shared entity id counter.
        /// </summary>
        public TreeSegment(Tree tree, float rotation, Vector2 position, Rectangle bounds, int width, bool tapered) {
            _tree = tree;
            _rotation = rotation;
            // Storing the radian value once saves converting it each time it is used.
            _rotationRad = (float)GeomUtils.DegreeToRadian(rotation);
            _position = position;
            _bounds = bounds;
            _width = width;
            _Id = Entities.Entity.GetNextEntityId();
            _tapered = tapered;
        }
    }
}
