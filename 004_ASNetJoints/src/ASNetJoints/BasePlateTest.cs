using System.Collections.Generic;
using System.Linq;

using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;

namespace ASNetJoints
{
    public class BasePlateTest : IRule
    {
        /// <summary>
        /// Default thickness of 10, in the length units the text box edits; it is used until Load
        /// overwrites it or the user edits the field.
        /// </summary>
        private double _plateThickness = 10;

        #region IRule Members

        #region Ciclo

        /// <summary>
        /// JointId->JointReturn (XRecord)
        /// Assign object ID to the joint, so the Joint can access its XData and XRecords.  
        /// Called immediately after joint is added to this ObjectContainer.
        /// </summary>
        private ObjectId _jointId;
        public Autodesk.AdvanceSteel.CADLink.Database.ObjectId JointId
        {
            get { return _jointId; }
            set { _jointId = value; }
        }

        /// <summary>
        /// Collects user input of objects, which are used to define the joint. 
        /// </summary>
        /// <param name="ui">User interface.</param> 
        public void Query(IUI ui)
        {
            IClassTypeFilter cFilter = ui.ClassFilter;
            // The filter is cleared first so that only parts, accepted below, can be picked.
            cFilter.Reset();

            cFilter.AppendAcceptedBaseClass(FilerObject.eObjectType.kPart);

            eUIErrorCodes errorCode;
            Autodesk.AdvanceSteel.Geometry.Point3d ptPicked;
            FilerObject joistFilerObj = ui.AcquireSingleObjectWithPoint(86800, out errorCode, out ptPicked);

            // If nothing is picked, the joint keeps no input objects and CreateObjects later finds
            // nothing to build.
            if (null != joistFilerObj)
            {
                IJoint jnt = DatabaseManager.Open(JointId) as IJoint;
                if (null != jnt)
                {
                    // Only one beam is passed in, so CreateObjects reads only the first input
                    // object.
                    jnt.SetInputObjects(new FilerObject[] { joistFilerObj }, new int[] { -1 });
                }
            }
        }
        #endregion
#endregion

        #region JointInterface

        /// <summary>
        /// Creates a plate at the start of the selected beam and associates it with the joint.
        /// </summary>
        public void CreateObjects()
        {
            IJoint jnt = DatabaseManager.Open(JointId) as IJoint;
            if (null != jnt)
            {
                FilerObject inputObj = jnt.InputObjects.FirstOrDefault();
                if (null != inputObj)
                {
                    Beam joist = inputObj as Beam;
                    // Input that is not a Beam is skipped and no plate is created.
                    if (null != joist)
                    {

                        Autodesk.AdvanceSteel.Geometry.Point3d csOrigin;
                        Vector3d csXVector, csYVector, csZVectors;
                        joist.PhysCSStart.GetCoordSystem(out csOrigin, out csXVector, out csYVector, out csZVectors);

                        // The plate lies in the plane through the start origin, with the start X
                        // axis as its normal.
                        Plate p = new Plate(new Plane(csOrigin, csXVector), csOrigin);
                        p.Thickness = _plateThickness;
                        // The plate has to be written to the database before it can be handed to
                        // the joint as a created object.
                        p.WriteToDb();

                        // Assiciate the created objects with the joint
                        CreatedObjectInformation crObj = new CreatedObjectInformation();
                        crObj.CreatedObject = p;
                        // This transfer id labels the plate among the joint's created objects, so
                        // it should stay stable between runs.
                        crObj.JointTransferId = "Plate";
                        crObj.Attributes = new eObjectsAttribute[] { };

                        // Associate the generated plates with the joint, so the joint can regenerate or delete it
                        {
                            List<CreatedObjectInformation> createdList = new List<CreatedObjectInformation>();
                            createdList.Add(crObj);
                            // Handing the plate to the joint lets the joint regenerate or delete
                            // it along with itself.
                            jnt.SetCreatedObjects(createdList, true);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Build the UI for updating the joint. Use this method to add (controls) to the joint rule page. 
        /// This will let the users to change joint’s properties.
        /// </summary>
        /// <param name="builder">User interface builder. Use this to add controls. They will be displayed in RuleUI.</param> 
        public void GetRulePages(IRuleUIBuilder builder)
        {
            builder.SheetPromptId = 97065;
            builder.FirstPageBitmapIdx = 68258;

            int controlPage = builder.BuildRulePage(87790, -1, 60601);

            // First control

            // field = _plateThickness           
            // unitType = length measure
            builder.AddTextBox(controlPage, "Plate thickness",
              "_plateThickness", typeof(double), Unit.eUnitType.kDistance);
        }

        public string GetTableName()
        {
            return "";
        }

        /// <summary>
        /// Connection joint is persistent (saved and loaded).  Use this method to save the joint inputs. 
        /// </summary>
        /// <param name="filer">Filer used for saving data.</param>
        public void Save(IFiler filer)
        {
            // Load reads this version before the thickness, so the order of writes and reads must
            // match.
            filer.WriteVersion(1);
            filer.WriteItem(_plateThickness, "_plateThickness");
        }

        /// <summary>
        /// Connection joint is persistent (saved and loaded).  Use this method to read the joint inputs. 
        /// </summary>  
        /// <param name="filer">Filer used for reading data.</param>
        public void Load(IFiler filer)
        {
            filer.ReadVersion();
            // The key must match the one used in Save, and the stored item is cast back to double.
            _plateThickness = (double)filer.ReadItem("_plateThickness");
        }
        #endregion
    }
}
