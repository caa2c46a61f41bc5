/*
 * Holds crafting recipe data: a Blueprint pairs a name and a list of required materials with the
 * static prefab it produces, wrapped in ResultBlueprintStaticPrefab. The Blueprint properties are
 * plain settable fields with no validation. A blueprint made with the empty constructor has a null
 * name, materials list and result until a caller assigns them.
 */
using SpaceGame.Prefabs;
using System.Collections.Generic;

namespace SpaceGame.Crafting {
    class ResultBlueprintStaticPrefab {
        private StaticPrefabType _staticPrefabType;

        public ResultBlueprintStaticPrefab(StaticPrefabType staticPrefabType) {
            _staticPrefabType = staticPrefabType;
        }

        public StaticPrefabType StaticPrefabType {
            get {
                return _staticPrefabType;
            }
        }
    }

    class Blueprint {
        private string _name;
        private ResultBlueprintStaticPrefab _resultStaticPrefab;
        private List<RequiredRecipeMaterial> _requiredMaterials;

        public Blueprint() {
            
        }

        public string Name {
            get {
                return _name;
            }

            set {
                _name = value;
            }
        }

        /// <summary>
        /// The setter stores the caller's list by reference, so later changes the caller makes to
        /// that list show up here.
        /// </summary>
        public List<RequiredRecipeMaterial> RequiredMaterials {
            get {
                return _requiredMaterials;
            }

            set {
                _requiredMaterials = value;
            }
        }

        public ResultBlueprintStaticPrefab ResultStaticPrefab {
            get {
                return _resultStaticPrefab;
            }

            set {
                _resultStaticPrefab = value;
            }
        }
    }
}
