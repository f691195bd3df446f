/*
 * Holds one element of an AF asset tree as a plain object. It carries the element's identity,
 * path, template name, score and weight, and its flags, along with the underlying AFElement. Its
 * attributes and child elements hang off it, so nesting instances rebuilds the tree.
 */
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;

namespace Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem
{
    public class ElementAF
    {
        public Guid? ID { get; set; }
        public String Name { get; set; }
        public string CategoriesString { get; set; }
        public double Score { get; set; }
        public int Weight { get; set; }
        public string Path { get; set; }
        public AFElement ElementReference { get; set; }
        /// <summary>
        /// Attributes and Children are public fields, not properties, and each starts as an empty
        /// list, so items can be added right after construction.
        /// </summary>
        public List<AttributeAF> Attributes = new List<AttributeAF>();
        public List<ElementAF> Children = new List<ElementAF>();
        public bool HasChildren { get; set; }
        public bool IsRoot { get; set; }
        public bool IsEquipment { get; set; }
        public bool Maintenance { get; set; }
        public bool SDCD { get; set; }
        public string Template { get; set; }
    }
}
