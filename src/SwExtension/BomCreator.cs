/*
 * Builds parts into an open assembly from a tree of BomNode objects, depth first. For each node, a
 * new part is saved under the node's name, tagged with the node's value as a text custom property
 * and added to the assembly, before its children are handled in list order.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelleRio.Sample
{
    public partial class BomCreator
    {
        public class BomNode
        {
            public string PartName { get; set; }
            public string CustomProperty { get; set; }
            public List<BomNode> Children { get; set; }

            /// <summary>
            /// Children starts empty, so a leaf needs no null check during recursion.
            /// </summary>
            public BomNode(string partName, string customProperty)
            {
                PartName = partName;
                CustomProperty = customProperty;
                Children = new List<BomNode>();
            }
        }

        /// <summary>
        /// Returns -1 only for a null node and 1 otherwise, even when part creation fails. A null
        /// part skips its whole subtree. For a root A with children B and C, the order is A, then B
        /// and all of B's descendants, then C.
        /// </summary>
        public static int CreateBomHierarchy(BomNode node, AssemblyDoc swAssembly, ISldWorks swApp)
        {
            if (node == null) return -1;

            // Create the part
            ModelDoc2 part = CreateNewPart(node.PartName, swApp);

            if (part != null)
            {
                // Add custom property
                AddCustomProperty(part, "BOM_CustomProperty", node.CustomProperty);

                // Insert the part into the assembly
                InsertPartIntoAssembly($"{node.PartName}.SLDPRT", swAssembly, swApp);


                // Recursively create the next child part if it exists
                foreach (var childNode in node.Children)
                {
                    CreateBomHierarchy(childNode, swAssembly, swApp);
                }
            }

            return 1;
        }

        private static ModelDoc2 CreateNewPart(string partName, ISldWorks swApp)
        {
            ModelDoc2 part = (ModelDoc2)swApp.NewPart();
            part.SaveAs($"{partName}.SLDPRT");
            return part;
        }

        private static void InsertPartIntoAssembly(string partPath, AssemblyDoc swAssembly, ISldWorks swApp)
        {
            swAssembly.AddComponent(partPath, 0, 0, 0);
        }

        private static void AddCustomProperty(ModelDoc2 part, string propertyName, string propertyValue)
        {
            CustomPropertyManager swCustPropMgr = part.Extension.get_CustomPropertyManager("");
            // The empty configuration name targets document-level properties, and the replace
            // option overwrites an existing value.
            swCustPropMgr.Add3(propertyName, (int)swCustomInfoType_e.swCustomInfoText, propertyValue, (int)swCustomPropertyAddOption_e.swCustomPropertyReplaceValue);

            // CreateNewPart saved the part before the property existed
            part.Save();
        }

    }
}
