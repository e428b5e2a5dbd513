/*
 * Installs a named demo by copying its files from a per-demo folder under the demos path into the
 * live application folders, then returns the SQL lines for the active database type. Each of the
 * four XML files gets its own try block, so a failure in one is logged and the rest still run.
 * Before a live XML file is replaced it is renamed to ".bak", which replaces any older ".bak".
 * Document layouts are backed up into sibling BAK folders before they are overwritten, while user
 * button and item images are overwritten with no backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public partial class DemoDataBO
    {
        /// <summary>
        /// Copying runs first and its failures are only logged, so a returned script may go with a
        /// partly installed demo.
        /// </summary>
        public List<string> GetDemo(DemoDataBE demoData)
        {
            StreamReader sr;
            List<string> Result = new List<string>();
            // Built by concatenation, so Constant.PathDemos must end with a separator for the demo
            // folder to resolve.
            string PathDemos = Constant.PathDemos + demoData.DemoName + Path.DirectorySeparatorChar;
            // Applies to the whole path, so a demo named "Camión" is looked up in a folder named
            // "Camion".
            PathDemos = PathDemos.Replace("ó", "o");
            try
            {
                // If the demo has no copy of this file, the live file is left untouched.
                if (File.Exists(PathDemos + "POS_XML_BUTTON_BE.xml"))
                {
                    // The old backup is removed first because File.Move throws when the
                    // destination already exists.
                    if (File.Exists(Constant.PathXml + "POS_XML_BUTTON_BE.xml.bak"))
                    {
                        File.Delete(Constant.PathXml + "POS_XML_BUTTON_BE.xml.bak");
                    }
                    if (File.Exists(Constant.PathXml + "POS_XML_BUTTON_BE.xml"))
                    {
                        // Only one earlier version is kept; if the copy below then fails, the live
                        // file is gone and only the ".bak" remains.
                        File.Move(Constant.PathXml + "POS_XML_BUTTON_BE.xml", Constant.PathXml + "POS_XML_BUTTON_BE.xml.bak");
                    }
                    File.Copy(PathDemos + "POS_XML_BUTTON_BE.xml", Constant.PathXml + "POS_XML_BUTTON_BE.xml");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            // Same backup-then-copy sequence for the button matrix file, isolated so that an error
            // here does not stop the other files.
            try
            {
                if (File.Exists(PathDemos + "POS_XML_BUTTON_MATRIX_BE.xml"))
                {
                    if (File.Exists(Constant.PathXml + "POS_XML_BUTTON_MATRIX_BE.xml.bak"))
                    {
                        File.Delete(Constant.PathXml + "POS_XML_BUTTON_MATRIX_BE.xml.bak");
                    }
                    if (File.Exists(Constant.PathXml + "POS_XML_BUTTON_MATRIX_BE.xml"))
                    {
                        File.Move(Constant.PathXml + "POS_XML_BUTTON_MATRIX_BE.xml", Constant.PathXml + "POS_XML_BUTTON_MATRIX_BE.xml.bak");
                    }
                    File.Copy(PathDemos + "POS_XML_BUTTON_MATRIX_BE.xml", Constant.PathXml + "POS_XML_BUTTON_MATRIX_BE.xml");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            // Same sequence for the rooms file.
            try
            {
                if (File.Exists(PathDemos + "POS_XML_ARRAY_OF_ROOMS.xml"))
                {
                    if (File.Exists(Constant.PathXml + "POS_XML_ARRAY_OF_ROOMS.xml.bak"))
                    {
                        File.Delete(Constant.PathXml + "POS_XML_ARRAY_OF_ROOMS.xml.bak");
                    }
                    if (File.Exists(Constant.PathXml + "POS_XML_ARRAY_OF_ROOMS.xml"))
                    {
                        File.Move(Constant.PathXml + "POS_XML_ARRAY_OF_ROOMS.xml", Constant.PathXml + "POS_XML_ARRAY_OF_ROOMS.xml.bak");
                    }
                    File.Copy(PathDemos + "POS_XML_ARRAY_OF_ROOMS.xml", Constant.PathXml + "POS_XML_ARRAY_OF_ROOMS.xml");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            // Same sequence for the spa file.
            try
            {
                if (File.Exists(PathDemos + "POS_XML_ARRAY_OF_SPA.xml"))
                {
                    if (File.Exists(Constant.PathXml + "POS_XML_ARRAY_OF_SPA.xml.bak"))
                    {
                        File.Delete(Constant.PathXml + "POS_XML_ARRAY_OF_SPA.xml.bak");
                    }
                    if (File.Exists(Constant.PathXml + "POS_XML_ARRAY_OF_SPA.xml"))
                    {
                        File.Move(Constant.PathXml + "POS_XML_ARRAY_OF_SPA.xml", Constant.PathXml + "POS_XML_ARRAY_OF_SPA.xml.bak");
                    }
                    File.Copy(PathDemos + "POS_XML_ARRAY_OF_SPA.xml", Constant.PathXml + "POS_XML_ARRAY_OF_SPA.xml");
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            try
            {
                // All layout and image copying share this one try block, so the first exception
                // skips every remaining file in the section, but the database script below is
                // still read.
                if (Directory.Exists(Path.Combine(PathDemos, "doclayout")))
                {
                    // Directory.GetFiles is not recursive, so the A4 and Reports subfolders are
                    // not picked up here; they are handled by the blocks below.
                    List<string> filenames = Directory.GetFiles(Path.Combine(PathDemos, "doclayout")).ToList();
                    for (int i = 0; i < filenames.Count; i++)
                    {
                        // Concatenation here assumes Constant.PathDocLayout ends with a separator.
                        if (File.Exists(Constant.PathDocLayout + Path.GetFileName(filenames[i])))
                        {
                            if (!Directory.Exists(Path.Combine(Constant.PathDocLayout, "DocLayoutBAK")))
                            {
                                Directory.CreateDirectory(Path.Combine(Constant.PathDocLayout, "DocLayoutBAK"));
                            }
                            // Overwrite is on, so the BAK folder holds only the most recent
                            // earlier version of each file; live layouts that the demo does not
                            // ship are neither backed up nor touched.
                            File.Copy(Constant.PathDocLayout + Path.GetFileName(filenames[i]),
                         Path.Combine(Constant.PathDocLayout, "DocLayoutBAK", Path.GetFileName(filenames[i])), true);
                        }
                        // Runs whether or not a backup was made, replacing any live file of the
                        // same name.
                        File.Copy(filenames[i],
                         Constant.PathDocLayout + Path.GetFileName(filenames[i]), true);
                    }
                }
                // A4 layouts are backed up into DocLayoutA4BAK, a folder beside the A4 folder
                // rather than inside it.
                if (Directory.Exists(Path.Combine(PathDemos, "doclayout", "A4")))
                {
                    List<string> filenames = Directory.GetFiles(Path.Combine(PathDemos, "doclayout", "A4")).ToList();
                    for (int i = 0; i < filenames.Count; i++)
                    {
                        if (File.Exists(Path.Combine(Constant.PathDocLayout, "A4", Path.GetFileName(filenames[i]))))
                        {
                            if (!Directory.Exists(Path.Combine(Constant.PathDocLayout, "DocLayoutA4BAK")))
                            {
                                Directory.CreateDirectory(Path.Combine(Constant.PathDocLayout, "DocLayoutA4BAK"));
                            }
                            File.Copy(Path.Combine(Constant.PathDocLayout, "A4", Path.GetFileName(filenames[i])),
                         Path.Combine(Constant.PathDocLayout, "DocLayoutA4BAK", Path.GetFileName(filenames[i])), true);
                        }
                        File.Copy(filenames[i],
                         Path.Combine(Constant.PathDocLayout, "A4", Path.GetFileName(filenames[i])), true);
                    }
                }
                // Reports layouts follow the same pattern, with DocLayoutReportsBAK as the backup
                // folder.
                if (Directory.Exists(Path.Combine(PathDemos, "doclayout", "Reports")))
                {
                    List<string> filenames = Directory.GetFiles(Path.Combine(PathDemos, "doclayout", "Reports")).ToList();
                    for (int i = 0; i < filenames.Count; i++)
                    {
                        if (File.Exists(Path.Combine(Constant.PathDocLayout, "Reports", Path.GetFileName(filenames[i]))))
                        {
                            if (!Directory.Exists(Path.Combine(Constant.PathDocLayout, "DocLayoutReportsBAK")))
                            {
                                Directory.CreateDirectory(Path.Combine(Constant.PathDocLayout, "DocLayoutReportsBAK"));
                            }
                            File.Copy(Path.Combine(Constant.PathDocLayout, "Reports", Path.GetFileName(filenames[i])),
                         Path.Combine(Constant.PathDocLayout, "DocLayoutReportsBAK", Path.GetFileName(filenames[i])), true);
                        }
                        File.Copy(filenames[i],
                         Path.Combine(Constant.PathDocLayout, "Reports", Path.GetFileName(filenames[i])), true);
                    }
                }


                // Images have no backup step and replace existing files of the same name.
                if (Directory.Exists(Path.Combine(PathDemos, "images", "user", "buttons")))
                {
                    List<string> filenames = Directory.GetFiles(Path.Combine(PathDemos, "images", "user", "buttons")).ToList();
                    for (int i = 0; i < filenames.Count; i++)
                    {
                        // File.Copy throws if the target folder does not exist, which would abort
                        // the remaining copies in this block.
                        File.Copy(filenames[i],
                         Path.Combine(Constant.PathUserButtons, Path.GetFileName(filenames[i])), true);
                    }
                }

                if (Directory.Exists(Path.Combine(PathDemos, "images", "user", "items")))
                {
                    List<string> filenames = Directory.GetFiles(Path.Combine(PathDemos, "images", "user", "items")).ToList();
                    for (int i = 0; i < filenames.Count; i++)
                    {
                        File.Copy(filenames[i],
                         Path.Combine(Constant.PathUserItems, Path.GetFileName(filenames[i])), true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            try
            {
                string DemoFileName;
                // Any database type other than MYSQL falls through to the SQLite script.
                if (IniFile.DbType == DbTypes.MYSQL)
                {
                    DemoFileName = "mysql.demo";
                }
                else
                {
                    DemoFileName = "sqlite.demo";
                }
                if (File.Exists(PathDemos + DemoFileName))
                {
                    using (sr = new StreamReader(PathDemos + DemoFileName, Encoding.UTF8))
                    {
                        string Line;
                        while ((Line = sr.ReadLine()) != null)
                        {
                            if (IniFile.DbType == DbTypes.MYSQL)
                            {
                                // Backslashes in the path are doubled so that they stay literal
                                // inside MySQL string literals; for example, C:\App becomes
                                // C:\\App.
                                Line = Line.Replace("<<APPPATH>>", Constant.GetApplicationPath().Replace("\\", "\\\\"));
                            }
                            else
                            {
                                Line = Line.Replace("<<APPPATH>>", Constant.GetApplicationPath());
                            }

                            // Empty lines are dropped, but whitespace-only lines are kept; each
                            // line becomes its own entry, so a statement written over several
                            // lines arrives split.
                            if (!string.IsNullOrEmpty(Line))
                            {
                                Result.Add(Line);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            // Empty when no script exists for the database type; partial if reading failed midway,
            // since lines read before the error stay in the list.
            return Result;
        }
    }
}
