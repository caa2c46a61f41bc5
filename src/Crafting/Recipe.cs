/*
 * Holds one crafting recipe as plain data: what it needs, which tool type it needs, what it
 * produces, plus a name, a category and an extra requirement string. It has no logic of its own.
 * Callers fill it through the properties, and code that checks or performs a craft reads the
 * values back.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Lidgren.Network;
using System.Xml.Serialization;
using SpaceGame.Items;

namespace SpaceGame.Crafting
{
    class Recipe
    {
        //Our essential recipe bits and such.
        private string _name;
        private RequiredRecipeMaterial _primaryMaterial;
        private List<RequiredRecipeMaterial> _secondaryMaterials;
        public InventoryItemType _requiredToolType;
        private ResultRecipeItem _resultRecipeItem;
        private string _category;
        private string _additionalRequirement;

        private List<RequiredRecipeMaterial> _requiredMaterials;

        /// <summary>
        /// Leaves every field at its default, so RequiredMaterials, ResultItem and the strings stay
        /// null until a caller sets them.
        /// </summary>
        public Recipe()
        {
            
        }

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        public string Category 
        { 
            get { return this._category; }
            set { this._category = value; }
        }

        public List<RequiredRecipeMaterial> RequiredMaterials
        {
            get { return this._requiredMaterials; }
            set { this._requiredMaterials = value; }
        }

        public InventoryItemType RequiredToolType
        {
            get { return this._requiredToolType; }
            set { this._requiredToolType = value; }
        }

        public ResultRecipeItem ResultItem
        {
            get { return this._resultRecipeItem; }
            set { this._resultRecipeItem = value; }
        }

        public string AdditionalRequirement
        {
            get { return this._additionalRequirement; }
            set { this._additionalRequirement = value; }
        }
    }
}
