// Plain stand-in for the Revit API (the host program), not Revit: opens a plain text project description,
// the stand-in's replacement for a .rvt file. Each line is a command; '#' starts a comment.
//   view3d NAME         a 3D view, the active view
//   sun LAT LON         the site of the sun and shadow settings, in degrees
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        public static Document Open(string fileName)
        {
            Document document = new Document(Path.GetFileNameWithoutExtension(fileName)) { PathName = fileName };
            ViewFamilyType viewType = document.AllElements.OfType<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.ThreeDimensional);
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Split('#')[0].Trim();
                if (line.Length == 0)
                    continue;
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "view3d":
                        View3D view = View3D.CreateIsometric(document, viewType.Id);
                        view.Name = string.Join(" ", words.Skip(1));
                        document.ActiveView = view;
                        break;
                    case "sun":
                        document.ActiveView.SunAndShadowSettings.Latitude = double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) * Math.PI / 180;
                        document.ActiveView.SunAndShadowSettings.Longitude = double.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture) * Math.PI / 180;
                        break;
                    default:
                        document.ReadLine(words);
                        break;
                }
            }
            return document;
        }

        // the project descriptions' other commands, as the parts add them
        partial void ReadLine(string[] words, ref bool known);

        private void ReadLine(string[] words)
        {
            bool known = false;
            ReadLine(words, ref known);
            if (!known)
                throw new FormatException("Unknown line in the project description: " + string.Join(" ", words));
        }
    }
}
