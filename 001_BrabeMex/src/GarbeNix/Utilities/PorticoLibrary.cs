/*
 * Maps a module's display title to a fixed module code through one static switch on exact title
 * strings, with no state. A match sets `id` and returns true. Anything else sets `id` to null and
 * returns false, including a different case, extra spaces or a null title. Titles that look alike
 * are separate keys with their own codes, for example "IB: Osmolarity" and "Osmosis", or "IB:
 * Enzymes" and "Enzyme Functionality".
 */
using UnityEngine;

namespace GarbeNix.Utilities
{
    public class PorticoLibrary
    {
        /// <summary>
        /// Looks up `name` as a whole string. For example, "Osmosis" gives "BIOLOGY-OSMOSIS" and
        /// true, but "osmosis" gives null and false. The out parameter is assigned on every path,
        /// so callers can read `id` whatever the result.
        /// </summary>
        public static bool ID(string name, out string id)
        {
            // A C# string switch compares ordinally, so matching is case- and culture-sensitive,
            // and a null `name` matches no case and reaches default.
            switch (name)
            {
                //TUTORIAL
                case "BrabeMex Guided Tutorial":
                    // The tutorial code has its own prefix and does not follow the subject-group
                    // pattern used by the other entries.
                    id = "VXRL-TUTORIAL";
                    break;

                //IB LABS
                case "IB: Chromatography":
                    id = "IB-BIO-CHROMATOGRAPHY";
                    break;
                case "IB: Osmolarity":
                    id = "IB-BIO-OSMOLARITY";
                    break;
                case "IB: Enzymes":
                    id = "IB-BIO-ENZYMES";
                    break;
                case "IB: Potometer":
                    id = "IB-BIO-POTOMETER";
                    break;
                case "IB: States of Matter":
                    id = "IB-CHEM-STATESOFMATTER";
                    break;
                case "IB: Mastering Mass & Volume":
                    id = "IB-CHEM-MASSVOLUME";
                    break;
                case "IB: Formula Compound of Magnesium & Oxygen":
                    id = "IB-CHEM-MAGOXIDE";
                    break;

                //BIOLOGY
                case "pH & Cell Structure":
                    id = "BIOLOGY-PHCELL";
                    break;

                case "Biomolecular Structures and Functions":
                    id = "BIOLOGY-CELLCOMPOSITION";
                    break;

                case "Microscopy":
                    id = "BIOLOGY-MICROSCOPY";
                    break;

                case "Diffusion":
                    id = "BIOLOGY-DIFFUSION";
                    break;

                case "Osmosis":
                    id = "BIOLOGY-OSMOSIS";
                    break;

                case "Enzyme Functionality":
                    id = "BIOLOGY-ENZYMES";
                    break;

                //CHEMISTRY
                case "Red Cabbage pH Indicator":
                    id = "CHEMISTRY-CABBAGE";
                    break;

                case "Density of Liquids & Solids":
                    id = "CHEMISTRY-DENSITY";
                    break;

                case "Physical Properties of Chemical Compounds":
                    id = "CHEMISTRY-COMPOUNDS";
                    break;

                case "Separating Physical & Chemical Properties":
                    id = "CHEMISTRY-SALTSAND";
                    break;

                case "Avogadro's Number":
                    id = "CHEMISTRY-AVOGADRO";
                    break;

                case "The Mole in Chemical Formulas":
                    id = "CHEMISTRY-MOLEFORMULA";
                    break;

                case "Chemical Reactions":
                    id = "CHEMISTRY-REACTIONS";
                    break;

                // Dissection Labs
                case "Frog Dissection":
                    id = "DISSECTION-FROG";
                    break;

                case "Pig Dissection":
                    id = "DISSECTION-PIG";
                    break;

                case "Dogfish Dissection":
                    id = "DISSECTION-DOGFISH";
                    break;

                case "Squid & Seastar Dissection":
                    id = "DISSECTION-SQUID-SEASTAR";
                    break;

                //AI CHARACTERS LABS
                case "To Kill a Mockingbird: Harper Lee":
                    id = "AI-HARPERLEE";
                    break;

                case "Menlo Park: Thomas Edison":
                    id = "AI-THOMASEDISON";
                    break;
            
                case "Rental Negotiation":
                    id = "AI-NEGOTIATOR";
                    break;
                case "AI Student Classroom Teaching Simulator":
                    id = "AI-TEACHING-LAB";
                    break;

                // Listed with the AI character entries, but its code does not carry the "AI-"
                // prefix.
                case "The Nativity - Immersive Experience":
                    id = "BETHLEHEM-NATIVITY";
                    break;
            
                //FORENSICS
                case "Crime Scene Investigation":
                    id = "FORENSICS-HUB";
                    break;

                //ALGEBRA
                case "Algebra Factory":
                    id = "MATH-ALGEBRA-FACTORY";
                    break;

                //EUCLIDEAN
                case "Geometry: Euclidean Explorations":
                    id = "MATH-EUCLIDEAN";
                    break;

                //CYSAVO
                case "CYSAVO: Robotics":
                    id = "CYSAVO-ROBOTICS";
                    break;

                case "CYSAVO: Drones":
                    id = "CYSAVO-DRONES";
                    break;

                case "CYSAVO: Welding":
                    id = "CYSAVO-WELDING";
                    break;

                case "CYSAVO: Carpentry":
                    id = "CYSAVO-CARPENTRY";
                    break;

                case "CYSAVO: Nursing Assistant":
                    id = "CYSAVO-NURSING";
                    break;

                case "CYSAVO: Medical Assistant":
                    id = "CYSAVO-MEDICAL";
                    break;
                // This code is a prefix of the tractor safety code below, so anything that
                // compares codes by prefix would match both.
                case "CYSAVO: AgriTech":
                    id = "CYSAVO-AGRO";
                    break;

                // A separate title from "CYSAVO: AgriTech", with its own code.
                case "CYSAVO: AgriTech - Tractor Safety":
                    id = "CYSAVO-AGRO-TRACTOR";
                    break;
                
                case "CYSAVO: Vet Tech":
                    id = "CYSAVO-VETTECH";
                    break;

                case "CYSAVO: HVAC":
                    id = "CYSAVO-HVAC";
                    break;

                //OTHERS
                case "OSHA Safety Simulator":
                    // Both entries in this group share the same code prefix, which differs from
                    // their group heading.
                    id = "VELRETOR-OSHA";
                    break;

                case "Defibrillator/CPR Simulator":
                    id = "VELRETOR-DEFIB";
                    break;

                // Unknown titles get null, and the return value below depends on that.
                default:
                    id = null; 
                    break;
            }

            // Success comes from the assigned value, not from a separate flag, so every case must
            // assign a non-null code or its title will report as not found.
            return id != null;
        }
    }
}
