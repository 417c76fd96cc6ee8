/*
 * Defines the AstCreateCircularPlate command, which shows CircularPlateWindow modally and, on OK,
 * builds a round plate in the current UCS from the entered sizes. The plate is written to the
 * database first. Its outline is then rounded with vertex fillets, and an inner hole is cut when
 * the inner diameter fits. Any exception is swallowed, so a failure ends the command silently.
 */
using System;
using Autodesk.AdvanceSteel.Runtime;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;

using Autodesk.AutoCAD.ApplicationServices;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AdvanceSteel.ASModellingExtensions
{
    public class Commands
    {        
        [CommandMethod("NetCommands", "AstCreateCircularPlate", "AstorCreateCircularPlate", CommandFlags.Modal | CommandFlags.InProcess)]
        public void CreateCircularPlate()
        {
            try
            {
                CircularPlateWindow plate_window = new CircularPlateWindow();
                bool? ret = AcadApp.ShowModalWindow(plate_window);
                if (ret == true)
                {
                    double dOuterDiameter = plate_window.CurrentPlateInfo.OuterDiameter;
                    double dPlateThickness = plate_window.CurrentPlateInfo.Thickness;
                    double dInnerDiameter = plate_window.CurrentPlateInfo.InnerDiameter;

                    Point3d origin = new Point3d(0, 0, 0);
                    Vector3d x = new Vector3d(1, 0, 0);
                    Vector3d y = new Vector3d(0, 1, 0);
                    Vector3d z = new Vector3d(0, 0, 1);
                    // Replaces the world-axis defaults with the current UCS origin and axes, so
                    // the plate lies in the user's working plane.
                    CADDocumentManager.CurrentUCS().GetCoordSystem(out origin, out x, out y, out z);

                    //Create the current Document access
                    using (DocumentAccess currentDocLock = new DocumentAccess())
                    {
                        //create the Plate Object
                        Plate plateObject = new Plate(new Plane(origin, x, y), origin, dOuterDiameter, dOuterDiameter);
                        plateObject.Thickness = dPlateThickness;
                        plateObject.Portioning = 0.0;
                        // Features are added only after WriteToDb returns a valid id. The outer
                        // diameter was passed for both plate size arguments, and the four corner
                        // fillets of radius D/2 (100 for D = 200) round that outline.
                        if (plateObject.WriteToDb() != ObjectId.kNull)
                        {
                            for (short i = 0; i < 4; i++)
                            {
                                PlateFeatVertFillet featPlate = new PlateFeatVertFillet(0, i, dOuterDiameter/2, FilerObject.eFilletTypes.kFillet);
                                plateObject.AddFeature(featPlate);
                            }
                            // A hole is cut only when 0 < inner < outer; its radius is half the
                            // inner diameter, e.g. 15 for 30.
                            if (dInnerDiameter > 0 && dInnerDiameter < dOuterDiameter)
                            {
                                PlateContourNotch plateCutor = new PlateContourNotch(plateObject, 0, origin, z, x, dInnerDiameter/2.0);
                                plateObject.AddFeature(plateCutor);
                            }
                            
                        }
                        // Commits even when WriteToDb returned a null id.
                        currentDocLock.Commit();
                    }
                }
            }
            catch (System.Exception)
            {
            }            
        }       
    }
}
