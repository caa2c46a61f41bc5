/*
 * Holds the data for one bush trunk sprite. This covers its ID, image name, sprite sheet and
 * source rectangle, BaseStartX and BaseEndX, two lists of limb tip points with leaf cluster
 * minimums and maximums, and two tip deviation values. Every property is a plain get/set with no
 * checks.
 */
using System.Collections.Generic;
using SpaceGame.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.XML {
    class BushTrunkData {

        private int _id;
        private string _imageName;
        private Texture2D _spriteSheet;
        private Rectangle _spriteBounds;
        private int _baseStartX;
        private int _baseEndX;
        // For optional leaf clusters
        private List<IntPoint> _optionalLimbTips;
        /// <summary>
        /// Both tip lists stay null until a setter assigns them, and the setters store the given
        /// list reference itself.
        /// </summary>
        private List<IntPoint> _requiredLimbTips;
        /// <summary>
        /// Nothing keeps a minimum at or below its maximum; these are stored exactly as set.
        /// </summary>
        private int _minOptionalLeafClusters;
        private int _maxOptionalLeafClusters;
        private int _minRequiredLeafClusters;
        private int _maxRequiredLeafClusters;
        /// <summary>
        /// The deviations default to 0 until assigned.
        /// </summary>
        private float _tipDeviationX;
        private float _tipDeviationY;
        public int ID {
            get { return _id; }
            set { _id = value; }
        }
        public string ImageName {
            get { return _imageName; }
            set { _imageName = value; }
        }
        public Texture2D SpriteSheet {
            get { return _spriteSheet; }
            set { _spriteSheet = value; }
        }
        public Rectangle SpriteBounds {
            get { return _spriteBounds; }
            set { _spriteBounds = value; }
        }
        public int BaseStartX {
            get { return _baseStartX; }
            set { _baseStartX = value; }
        }
        public int BaseEndX {
            get { return _baseEndX; }
            set { _baseEndX = value; }
        }

        public int MinOptionalLeafClusters {
            get { return _minOptionalLeafClusters; }
            set { _minOptionalLeafClusters = value; }
        }
        public int MaxOptionalLeafClusters {
            get { return _maxOptionalLeafClusters; }
            set { _maxOptionalLeafClusters = value; }
        }
        public int MinRequiredLeafClusters {
            get { return _minRequiredLeafClusters; }
            set { _minRequiredLeafClusters = value; }
        }
        public int MaxRequiredLeafClusters {
            get { return _maxRequiredLeafClusters; }
            set { _maxRequiredLeafClusters = value; }
        }
        public List<IntPoint> OptionalLimbTips {
            get { return _optionalLimbTips; }
            set { _optionalLimbTips = value; }
        }
        public List<IntPoint> RequiredLimbTips {
            get { return _requiredLimbTips; }
            set { _requiredLimbTips = value; }
        }
        public float TipDeviationX {
            get {
                return _tipDeviationX;
            }
            set {
                _tipDeviationX = value;
            }
        }
        public float TipDeviationY {
            get {
                return _tipDeviationY;
            }
            set {
                _tipDeviationY = value;
            }
        }
    }
}
