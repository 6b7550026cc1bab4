/*
 * Prepares the data and extra files for a generated app, all as members of the AGP partial class.
 * CheckTblVar renames table and field variable names until they no longer clash. GenTableUnit
 * decides whether a table takes part in a control unit, using TblGen, the comma-separated
 * TblSysGenUnits list (which GenDB extends through AddSysGenUnits) and a CheckCond expression.
 * GenDB writes one data file per table for the "jsdata" control or, with remote data, copies the
 * database file; GenMisc produces language, icon, splash, VS project, setting and user files. Most
 * outputs run twice: a test run records entries in Project.ControlList, and a real run reads each
 * entry's ItemGen to decide whether to produce that output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace DORLERO
{
    public partial class AGP
    {
        /// <summary>
        /// Makes names unique in three passes over Project.DB._Tables, all case-insensitive: table
        /// variables among loaded tables, then generated table names that could equal another table
        /// name joined to a control id, then field names within each generated table. Any renamed
        /// name keeps its base and gets a numeric suffix.
        /// </summary>
        private void CheckTblVar()
        {
            // Collects every table variable name assigned so far; later passes check against it
            // and the field pass uses it too, so a field cannot take a table's name.
            List<string> vars = new List<string>();
            List<string> fldvars = new List<string>();
            string wrkvar = string.Empty;
            // Generated tables are sorted first, so on a clash they keep their names and the
            // non-generated table gets the suffix.
            List<AGPTable> tbls = Project.DB._Tables.FindAll(x => x.TblLoaded).OrderBy(y => y.TblGen ? 0 : 1).ToList();
            int idx = 0;
            string avar = string.Empty;

            foreach (AGPTable tbl in tbls)
            {
                // The suffix counter restarts for each table, and the suffix is always added to
                // the original TblVar. Example: with "Orders" and "orders_1" already taken, a
                // third "orders" tries "orders_1" and ends as "orders_2".
                idx = 0;
                avar = tbl.TblVar;
                while (vars.Exists(v => v.Equals(avar, StringComparison.CurrentCultureIgnoreCase)))
                {
                    idx += 1;
                    avar = tbl.TblVar + "_" + idx.ToString();
                }
                if (avar != tbl.TblVar) tbl.TblVar = avar;
                vars.Add(avar);
            }
            // Only generated tables whose name contains an underscore can look like
            // "<table>_<control id>", so only those are checked again; this list is not limited to
            // loaded tables.
            tbls = Project.DB._Tables.FindAll(x => x.TblGen && x.TblVar.Contains("_"));
            var ctrlids = new List<string>();
            foreach (var c in Project.Controls)
            {
                // Only "table" and "report" controls with an empty CtrlTagExt supply the suffixes
                // that a table name could collide with.
                if ((c.CtrlType == "table" || c.CtrlType == "report") && c.CtrlTagExt == "") ctrlids.Add(c.CtrlID);
            }
            foreach (AGPTable tbl in tbls)
            {
                avar = tbl.TblVar;
                // The table's own name is removed from vars before the check, so it cannot match
                // against itself; it is re-added after the check below.
                string wrkvar1 = vars.Find(v => v.Equals(avar, StringComparison.CurrentCultureIgnoreCase));
                if (!string.IsNullOrEmpty(wrkvar1)) vars.Remove(wrkvar1);
                bool done = false;
                // Unlike the first pass, the counter starts at 1. Example: tables "cust" and
                // "cust_list" with a control "list": "cust_list" equals "cust" + "_" + "list", so
                // it becomes "cust_list_1", and the loop checks that new name again.
                idx = 1;
                while (!done)
                {
                    bool v1exists = false;
                    foreach (var v in ctrlids)
                    {
                        foreach (var v1 in vars)
                        {
                            if (avar.Equals(v1 + "_" + v, StringComparison.CurrentCultureIgnoreCase))
                            {
                                avar = tbl.TblVar + "_" + idx.ToString();
                                idx++;
                                v1exists = true;
                                break;
                            }
                        }
                        // The break leaves both loops so the check restarts from the first control
                        // id with the new name; done is set only after a full scan finds no match.
                        if (v1exists) { break; }
                    }
                    if (!v1exists) done = true;
                }
                if (avar != tbl.TblVar) tbl.TblVar = avar;
                // The final name goes back into vars so tables checked later in this pass are
                // compared against it.
                vars.Add(avar);
            }
            // Only loaded tables that are generated or have a system-generated unit get field
            // names checked.
            foreach (AGPTable tbl in Project.DB._Tables)
            {
                if (tbl.TblLoaded && (tbl.TblGen || !string.IsNullOrEmpty(tbl.TblSysGenUnits)))
                {
                    // The counter resets per table but not per field, so suffixes keep rising
                    // across one table's fields. Example: with a table named "orders", a field
                    // "orders" becomes "orders_1", and a later field "Orders" in the same table
                    // becomes "Orders_2".
                    idx = 0;
                    fldvars.Clear();
                    foreach (AGPField fld in tbl._Fields)
                    {
                        string avar1 = fld.FldParm;
                        wrkvar = avar1;
                        while (fldvars.Exists(v => v.Equals(wrkvar, StringComparison.CurrentCultureIgnoreCase)) || vars.Exists(v => v.Equals(wrkvar, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            idx += 1;
                            avar1 = fld.FldParm + "_" + idx.ToString();
                            wrkvar = avar1;
                        }
                        // FldVar is written only when a suffix was needed; otherwise the field
                        // keeps whatever FldVar it already had.
                        if (avar1 != fld.FldParm) fld.FldVar = avar1;
                        // The original FldParm, not the suffixed name, is recorded, so later
                        // fields are checked against the parameter names.
                        wrkvar = fld.FldParm;
                        fldvars.Add(wrkvar);
                    }
                }
            }
        }

        /// <summary>
        /// Adds id to a comma-separated unit list and returns it without empty entries or
        /// duplicates, in first-seen order. Matching is case-sensitive. Example: units "" and id
        /// "jsdata" give "jsdata"; units "a,,a" and id "b" give "a,b".
        /// </summary>
        private string AddSysGenUnits(string units, string id)
        {
            var arr = Convert.ToString(units).Split(',').ToList();
            if (!arr.Contains(id)) arr.Add(id);
            arr = arr.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            return string.Join(",", arr);
        }

        /// <summary>
        /// Decides whether Tbl is produced for unit sId of kind sType. A table that is not
        /// generated still counts if sId is one of its TblSysGenUnits (exact, case-sensitive
        /// match). It must then also have a TblType that suits the unit, and sCond must hold.
        /// </summary>
        private bool GenTableUnit(AGPTable Tbl, string sId, string sType, string sCond)
        {
            bool ret = Tbl.TblGen;

            if (!string.IsNullOrEmpty(Tbl.TblSysGenUnits))
            {
                string[] arr = Tbl.TblSysGenUnits.Split(',');
                foreach (string s in arr)
                {
                    if (s == sId)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            if (ret)
            {
                // The branches are tried in order, so a "table" unit accepts LINKTABLE too. The
                // "jsdata" unit accepts plain tables and views only with local data, and a
                // "report" unit accepts only REPORT tables. Any other pairing is rejected.
                if (sType == "table" && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW" || Tbl.TblType == "LINKTABLE")) ret = true;
                else if (sId == "jsdata" && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW")) ret = !Project.RemoteData;
                else if (sType == "report" && Tbl.TblType == "REPORT") ret = true;
                else ret = false;
            }
            if (ret)
            {
                // Set before CheckCond runs, because its "table" and "field" conditions read
                // Project.DB.CurrentTableItem.
                Project.DB.SetTableItem(Tbl.TblName);
                ret = CheckCond(sCond);
            }
            return ret;
        }

        /// <summary>
        /// Returns 1 when the database file is missing or cannot be copied. A data-file error sets
        /// Project.ProjErr and returns 0, so callers must look at ProjErr for that case. Data files
        /// are written only in a real run when a "jsdata" control exists; the database copy happens
        /// only with remote data.
        /// </summary>
        private int GenDB(AGPDatabase_base DBObj, bool testrun)
        {
            // Takes the first control whose id is exactly "jsdata"; without one, the whole
            // data-file phase is skipped.
            AGPControl jsdataCtrl = null;
            foreach (AGPControl c in Project.Controls)
            {
                if (c.CtrlID == "jsdata")
                {
                    jsdataCtrl = c;
                    break;
                }
            }

            if (jsdataCtrl != null && !testrun)
            {
                List<string> outFolders = new List<string>();
                // The image, media and file output folders are created when their folder controls
                // exist, and passed to ConvertTableToFile. The images folder also gets "list" and
                // "view" subfolders.
                string wrkFolder = GetFolderByID("_images");
                if (!string.IsNullOrEmpty(wrkFolder))
                {
                    string folder = OutDSN(wrkFolder);
                    common.ForceFolder(common.ProperFolderName(folder) + "list");
                    common.ForceFolder(common.ProperFolderName(folder) + "view");
                    outFolders.Add(folder);
                }
                wrkFolder = GetFolderByID("_media");
                if (!string.IsNullOrEmpty(wrkFolder))
                {
                    string folder = OutDSN(wrkFolder);
                    common.ForceFolder(folder);
                    outFolders.Add(folder);
                }
                wrkFolder = GetFolderByID("_files");
                if (!string.IsNullOrEmpty(wrkFolder))
                {
                    string folder = OutDSN(GetFolderByID("_files"));
                    common.ForceFolder(folder);
                    outFolders.Add(folder);
                }

                // With local data, every table a generated table looks up through a field must
                // also be written, or the app would lack its lookup data. The added "jsdata" unit
                // makes the data-file loop below include it.
                if (!Project.RemoteData)
                {
                    foreach (AGPTable Tbl in Project.DB._Tables)
                    {
                        if ((Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW") && Tbl.TblGen)
                        {
                            foreach (AGPField Fld in Tbl._Fields)
                            {
                                if (!string.IsNullOrEmpty(Fld.FldTagLnkTbl))
                                {
                                    AGPTable objTblLnk = Project.DB.TableItem(Fld.FldTagLnkTbl);
                                    if (objTblLnk != null)
                                    {
                                        // Only lookup tables that are not generated need the unit;
                                        // generated ones already pass the TblGen test of the loop
                                        // below.
                                        if (!objTblLnk.TblGen)
                                        {
                                            objTblLnk.TblSysGenUnits = AddSysGenUnits(objTblLnk.TblSysGenUnits, "jsdata");
                                        }
                                        // Sets ItemGen on the lookup table's jsdata entry, so the
                                        // loop below writes its file even if the entry had been
                                        // switched off. This happens whether or not the lookup
                                        // table is generated.
                                        if (objTblLnk.ControlList.ItemExist(jsdataCtrl.CtrlID)) objTblLnk.ControlList.Item(jsdataCtrl.CtrlID).ItemGen = true; // For Init database
                                    }
                                }
                            }
                        }
                    }
                }

                AGPConvert objConvert = new AGPConvert();
                foreach (AGPTable Tbl in Project.DB._Tables)
                {
                    // A table qualifies if it has any system-generated unit, not only "jsdata".
                    if ((Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW" || Tbl.TblType == "CUSTOMVIEW") && (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)))
                    {
                        // The file name is derived from TblVar, so the unique names from
                        // CheckTblVar keep tables from sharing a data file.
                        string filename = GetFileNameByCtrl(jsdataCtrl, Tbl.TblVar);
                        string folder = GetFolder(jsdataCtrl.CtrlOFolderID, jsdataCtrl.CtrlOFolder);
                        string csv = OutDSN(folder, filename);
                        // With remote data no file is written, but the table still reaches the
                        // error check below.
                        bool canGen = !Project.RemoteData;
                        if (canGen && Tbl.ControlList.ItemExist(jsdataCtrl.CtrlID))
                        {
                            // The destination is recorded even when ItemGen is off. A table
                            // without a jsdata entry is written by default.
                            Tbl.ControlList.Item(jsdataCtrl.CtrlID).ItemDest = csv;
                            canGen = Tbl.ControlList.Item(jsdataCtrl.CtrlID).ItemGen; // Set by custom code
                        }
                        if (canGen)
                        {
                            AGPVars.STATUS.SendMessage("Generating data file " + filename + "...\r\n");
                            objConvert.ConvertTableToFile(Tbl, outFolders, csv);
                        }
                        // A non-empty ProjErr, whatever set it, stops the loop at this table. The
                        // table name and control id are put in front of the message.
                        if (!string.IsNullOrEmpty(Project.ProjErr))
                        {
                            Project.ProjErr = "Generate Table " + Tbl.TblName + " " + jsdataCtrl.CtrlID + " page error\r\n" + Project.ProjErr;
                            return 0;
                        }
                    }
                }
            }

            if (Project.RemoteData) // Copy database file
            {
                string dbpath = string.Empty;
                // Access and SQLite databases have a physical file path. Other types get a path
                // only from a SQL Express connection string that attaches a file.
                if (DBObj.DBType?.ToUpperInvariant() == "ACCESS" || DBObj.DBType?.ToUpperInvariant() == "SQLITE")
                {
                    dbpath = DBObj.DBPhyPath;
                }
                else if (!string.IsNullOrEmpty(DBObj.DBConnstr))
                {
                    // Needs both "AttachDbFilename" and "\SQLExpress" in the string. The path is
                    // taken from just after the "=" that follows the key up to the next ";" or the
                    // end, without trimming. Example:
                    // ".\SQLExpress;AttachDbFilename=C:\db\app.mdf;Integrated Security=True" gives
                    // "C:\db\app.mdf".
                    int pos1 = DBObj.DBConnstr.IndexOf("AttachDbFilename", StringComparison.InvariantCultureIgnoreCase);
                    int pos2 = DBObj.DBConnstr.IndexOf("\\SQLExpress", StringComparison.InvariantCultureIgnoreCase);
                    if (pos1 >= 0 && pos2 >= 0)
                    {
                        pos2 = DBObj.DBConnstr.IndexOf("=", pos1);
                        int pos3 = DBObj.DBConnstr.IndexOf(";", pos1);
                        if (pos2 >= 0)
                        {
                            if (pos3 >= 0) dbpath = DBObj.DBConnstr.Substring(pos2 + 1, pos3 - pos2 - 1);
                            else dbpath = DBObj.DBConnstr.Substring(pos2 + 1);
                        }
                    }
                }
                string filename = common.GetFileName(dbpath);
                // The copy goes to the "_server" folder under Project.Destination, extended below
                // by DBObj.DBPath when set.
                string outfolder = common.ProperFolderName(Project.Destination) + GetFolderByID("_server");
                bool gen = false;

                // An empty path skips the copy quietly and GenDB returns 0.
                if (!string.IsNullOrEmpty(dbpath))
                {
                    if (File.Exists(dbpath))
                    {
                        if (!string.IsNullOrEmpty(DBObj.DBPath)) outfolder = common.ProperFolderName(outfolder) + DBObj.DBPath;
                        string id = DBObj.DBID;
                        // The list id is "@" plus the lower-cased DBID, or "@db" when there is
                        // none. Example: DBID "Main" gives "@main".
                        if (string.IsNullOrEmpty(id)) id = "db";
                        id = "@" + id.ToLowerInvariant();
                        if (testrun)
                        {
                            Project.ControlList.Add(id, filename, true, "Copy database");
                        }
                        else
                        {
                            // Unlike the other outputs, the copy defaults to off: without a
                            // ControlList entry, gen stays false and nothing is copied.
                            if (Project.ControlList.ItemExist(id)) gen = Project.ControlList.Item(id).ItemGen; // Set by custom code
                            if (gen) UpdateProgress();
                        } 
                        try
                        {
                            if (gen && !testrun)
                            {
                                string dest = common.ProperFolderName(outfolder) + filename;
                                AGPVars.STATUS.SendMessage("Copying database " + filename + "...\r\n");
                                // An existing destination file is overwritten.
                                File.Copy(dbpath, dest, true);
                                // For a SQL Server data file, the matching log file is copied too
                                // if it exists. Example: "app.mdf" pairs with "app_log.ldf". The
                                // extension test is case-sensitive.
                                if (dbpath.EndsWith(".mdf"))
                                {
                                    dbpath = dbpath.Substring(0, dbpath.Length - 4) + "_log.ldf";
                                    dest = dest.Substring(0, dest.Length - 4) + "_log.ldf";
                                    if (File.Exists(dbpath)) File.Copy(dbpath, dest, true);
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            // Any copy failure is reported through ProjErr with the file name and
                            // returns 1.
                            Project.ProjErr = "Failed to copy file '" + filename + "'. Error: " + e.Message + ".";
                            return 1;
                        }
                    }
                    else
                    {
                        // The existence check runs in test runs too, so a missing source file
                        // fails both modes.
                        Project.ProjErr = "Source database file '" + dbpath + "' not found. Please check.";
                        return 1;
                    }
                }
            }
            return 0;
        }

        private void LoadProjectVariables() // Preset project variables
        {
            AGPVars.p_sOverwriteAll = string.Empty;
        }

        /// <summary>
        /// Evaluates a comma-separated list of conditions that must all hold. Each condition has
        /// the form source/name/operator/values, with an optional "function/" prefix; the values
        /// are separated by '|', and a match on any one value is enough. An empty string, a part
        /// that has fewer than four pieces, an unknown source or name, an unknown operator and any
        /// exception all count as true.
        /// </summary>
        private bool CheckCond(string str, XmlNode node = null)  // fld = table/field/operator/value
        {
            bool ret = false;
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return true;
                }
                ret = true;
                string[] conds = str.Split(',');
                foreach (string cond in conds)
                {
                    string fld = cond.Trim();
                    bool isFunction = false;
                    // The prefix is matched case-insensitively, and something must follow it. In
                    // that case the first piece names a public static method of the condition
                    // class, called with no arguments, and the second piece is the type its result
                    // is converted to.
                    if (fld.Length > 9 && fld.Substring(0, 9).ToLowerInvariant() == "function/")
                    {
                        fld = fld.Substring(9).Trim();
                        isFunction = true;
                    }
                    var flds = fld.Split('/');
                    ret = false;

                    if (flds.Length >= 4)
                    {
                        string tbl = flds[0];
                        string fldname = flds[1];
                        string cmp = flds[2];
                        string val = flds[3];
                        object objFldValue = null;
                        string objFldType = "String";

                        object objValue = null;
                        // Example: "table/TblType/eq/TABLE|VIEW" compares the current table's
                        // TblType with "TABLE" and then with "VIEW".
                        string[] valArr = val.Split('|');

                        ret = false;
                        if (isFunction) // Function call
                        {
                            Type objCnd = typeof(condition);
                            System.Reflection.MethodInfo info = objCnd.GetMethod(tbl);
                            if (info != null) objFldValue = common.cData(info.Invoke(null, null), fldname);
                        }
                        else
                        {
                            System.Reflection.PropertyInfo pi = null;
                            // The first piece chooses what is read: a property of the current
                            // control, the project, the database, the current table or the current
                            // field. It can also read a project custom property when the project
                            // has no such property, an XML attribute of node for "table", or the
                            // current app setting's id or type.
                            switch (tbl.ToLowerInvariant())
                            {
                                case "ctrl":
                                    pi = Project.CurrentControl().GetType().GetProperty(fldname);
                                    // When the property does not exist, the value stays null and
                                    // the type stays "String", so the comparisons below run
                                    // against null.
                                    if (pi != null) { objFldValue = pi.GetValue(Project.CurrentControl(), null); objFldType = common.getTypeName(pi.PropertyType.FullName); }
                                    break;
                                case "proj":
                                    pi = Project.GetType().GetProperty(fldname);
                                    if (pi != null) { objFldValue = pi.GetValue(Project, null); objFldType = common.getTypeName(pi.PropertyType.FullName); }
                                    else
                                    {
                                        AGPProject.AGProperty prop = Project.Properties.Find(p => p.Id == fldname);
                                        if (prop != null) { objFldValue = prop.Value; objFldType = prop.Type; objFldValue = common.cData(objFldValue, objFldType); }
                                    }
                                    break;
                                case "db":
                                    pi = Project.DB.GetType().GetProperty(fldname);
                                    if (pi != null) { objFldValue = pi.GetValue(Project.DB, null); objFldType = common.getTypeName(pi.PropertyType.FullName); }
                                    break;
                                case "table":
                                    if (node != null)
                                    {
                                        objFldValue = common.GetNodeAtt(node, fldname); objFldType = "String";
                                    }
                                    else
                                    {
                                        pi = Project.DB.CurrentTableItem.GetType().GetProperty(fldname);
                                        if (pi != null) { objFldValue = pi.GetValue(Project.DB.CurrentTableItem, null); objFldType = common.getTypeName(pi.PropertyType.FullName); }
                                    }
                                    break;
                                case "field":
                                    pi = Project.DB.CurrentTableItem.CurrentFieldItem.GetType().GetProperty(fldname);
                                    if (pi != null) { objFldValue = pi.GetValue(Project.DB.CurrentTableItem.CurrentFieldItem, null); objFldType = common.getTypeName(pi.PropertyType.FullName); }
                                    break;
                                case "setting":
                                    switch (fldname.ToLowerInvariant())
                                    {
                                        case "id": objFldValue = AGPVars.AppSetting.AppSettingID; break;
                                        case "type": objFldValue = AGPVars.AppSetting.AppSettingType; break;
                                        // An unknown setting name, like an unknown source, sets
                                        // ret and so skips the comparison; the condition counts as
                                        // met.
                                        default: ret = true; break;
                                    }
                                    break;
                                default:
                                    ret = true;
                                    break;
                            }
                        }
                        if (!ret)
                        {
                            foreach (string v in valArr) // In Values
                            {
                                // Stops at the first value that matches. Example: field value "A"
                                // with "ne" and values "A|B" is true, because "A" differs from
                                // "B".
                                if (ret) break;
                                // Each value is converted like the field value: with the
                                // function's type name, or with the property type for most
                                // sources. Control and setting values have only their quotes
                                // removed.
                                if (isFunction)
                                {
                                    objValue = common.cData(v, fldname);
                                }
                                else if (tbl.ToLowerInvariant() == "ctrl")
                                {
                                    objValue = common.NoQuote(v);
                                }
                                else if (tbl.ToLowerInvariant() == "setting")
                                {
                                    objValue = common.NoQuote(v);
                                }
                                else
                                    objValue = common.cData(v, objFldType);

                                // "eq" and "ne" compare the string forms case-sensitively. The
                                // four ordering operators convert both sides to integers, so a
                                // value that does not convert throws, and the catch makes the
                                // whole check true.
                                switch (cmp.ToLowerInvariant())
                                {
                                    case "eq":
                                        if (Convert.ToString(objFldValue) == Convert.ToString(objValue)) ret = true;
                                        break;
                                    case "ne":
                                        if (Convert.ToString(objFldValue) != Convert.ToString(objValue)) ret = true;
                                        break;
                                    case "gt":
                                        if (Convert.ToInt32(objFldValue) > Convert.ToInt32(objValue)) ret = true;
                                        break;
                                    case "ge":
                                        if (Convert.ToInt32(objFldValue) >= Convert.ToInt32(objValue)) ret = true;
                                        break;
                                    case "lt":
                                        if (Convert.ToInt32(objFldValue) < Convert.ToInt32(objValue)) ret = true;
                                        break;
                                    case "le":
                                        if (Convert.ToInt32(objFldValue) <= Convert.ToInt32(objValue)) ret = true;
                                        break;
                                    case "in":
                                        // "in" holds when the given value is a substring of the
                                        // field value, "ni" when it is not. Example: field
                                        // "TABLE,VIEW" is "in" with "VIEW".
                                        if (Convert.ToString(objFldValue).IndexOf(Convert.ToString(objValue)) >= 0) ret = true;
                                        break;
                                    case "ni":
                                        if (Convert.ToString(objFldValue).IndexOf(Convert.ToString(objValue)) < 0) ret = true;
                                        break;
                                    default:
                                        ret = true;
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A part without four slash-separated pieces is treated as met.
                        ret = true;
                    }
                    if (!ret) break; // All conditions must be true
                }
            }
            catch
            {
                // Any error during evaluation, such as a failed conversion or invocation, counts
                // as true.
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Calls OutDSN for the output folder of each "folder" control, skipping "_security", empty
        /// folders and folders whose JSON holds "{". The returned path is not used. Controls are
        /// read by 1-based index up to ControlCount.
        /// </summary>
        private void CreateOutputFolders()
        {
            for (int i = 1; i <= Project.ControlCount; i++)
            {
                AGPControl ctrl = Project.ControlItem(i);
                if (ctrl.CtrlType.ToLowerInvariant() == "folder" && !string.IsNullOrEmpty(ctrl.CtrlOFolder) && ctrl.CtrlOFolder != "_security" && !ctrl.CtrlOFolderJson.Contains("{"))
                    OutDSN(ctrl.CtrlOFolder);
            }
        }

        /// <summary>
        /// Resolves a folder from a folder-control id plus an optional subfolder, or returns Folder
        /// alone when no id is given. A "/" is inserted only when the id's folder lacks a trailing
        /// slash. Example: id folder "www/data" and Folder "json" give "www/data/json"; an unknown
        /// id gives "/json".
        /// </summary>
        private string GetFolder(string Id, string Folder)
        {
            string folder = string.Empty;
            if (!string.IsNullOrEmpty(Id))
            {
                folder = GetFolderByID(Id);
                if (Folder != string.Empty)
                {
                    if (!folder.EndsWith("\\") && !folder.EndsWith("/")) folder += "/";
                    folder += Folder;
                }
            }
            else
            {
                folder = Folder;
            }
            return folder;
        }

        /// <summary>
        /// Returns the output folder of the first "folder" control whose id matches
        /// case-insensitively, or an empty string when none does.
        /// </summary>
        private string GetFolderByID(string Id)
        {
            for (int i = 1; i <= Project.ControlCount; i++)
            {
                AGPControl ctrl = Project.ControlItem(i);
                if (ctrl.CtrlType.ToLowerInvariant() == "folder" &&
                    ctrl.CtrlID.ToLowerInvariant() == Id.ToLowerInvariant())
                {
                    return ctrl.CtrlOFolder;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the number of language outputs reported as done; icons, splash screens and the
        /// other files do not add to it. Produces, in order, language files, icons and splash
        /// screens, the VS project file, per-app-setting files and the copied user files, each
        /// either recorded for a test run or produced according to its ControlList entry.
        /// </summary>
        private int GenMisc(bool testrun)
        {
            int ret = 0;
            string tmp = string.Empty;

            AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
            // 1 Language file
            string lfile = string.Empty;
            // Multi-language projects handle every file in LanguageFiles; others handle only the
            // default language file.
            if (Project.MultiLanguage) lfile = Project.LanguageFiles;
            else lfile = Project.DefaultLanguageFile;
            if (!string.IsNullOrEmpty(lfile))
            {
                string[] langs = lfile.Split(',');
                string destfolder = GetFolderByID("_language");
                string[] langids = lfile.Split(',');
                for (int i = 0; i < langids.Length; i++)
                {
                    langids[i] = Project.Language.GetFileId(langids[i]);
                }
                for (int i = 0; i < langs.Length; i++)
                {
                    var wrklang = langs[i];
                    var id = langids[i];
                    tmp = AGPVars.doublequote(wrklang, 0);
                    string filename = tmp;
                    string lid = Project.Language.GetFileId(filename);
                    // With remote data, each language file is also written under its own name to
                    // the server language folder, or to "server/php/lang" when no such folder
                    // control exists.
                    if (Project.RemoteData) // Copy language file to php folder also
                    {
                        string destPHPfolder = GetFolderByID("_serverlanguage");
                        if (string.IsNullOrEmpty(destPHPfolder)) destPHPfolder = "server/php/lang";
                        if (CreateLangFile("@lang_" + filename, "Creating language file " + filename + "...", "Create language file",
                        AGPVars.LanguageFolder + "\\" + tmp, destPHPfolder, filename, testrun, Project.MultiLanguage, false)) ret += 1;
                    }
                    // The client copy is named after the language file id. Example: id "en-US"
                    // gives "en-US.json" in the "_language" folder. Each language can add up to
                    // three to ret.
                    filename = lid + ".json";
                    if (CreateLangFile("@lang_" + filename, "Creating language file " + filename + "...", "Create language file",
                        AGPVars.LanguageFolder + "\\" + tmp, destfolder, filename, testrun, Project.MultiLanguage, true)) ret += 1;

                    if (CopyLangJsFile(lid, testrun)) ret += 1;
                }
            }

            // 2 Icons, splash
            List<string[]> icons = new List<string[]>();
            List<string[]> splashes = new List<string[]>();
            // Icon and splash definitions come from the platform XML file named in the registry
            // defaults. Any exception in this whole section is swallowed, so the remaining icons
            // and splash screens are skipped without an error.
            string platformfile = common.LoadRegDefault("PlatformFile");
            try
            {
                XmlDocument objXmlDoc = new XmlDocument();
                objXmlDoc.Load(platformfile);
                XmlNodeList objNodes = objXmlDoc.SelectNodes("ew-setting/section");
                foreach (XmlNode secnode in objNodes)
                {
                    string secname = common.GetNodeAtt(secnode, "name");
                    // A section is used when its name matches the project platform
                    // case-insensitively, or when it is "android" or "ios" and the "Platforms"
                    // value is "All".
                    bool useSection = (secname.ToLowerInvariant() == Project.Platform?.ToLowerInvariant()) ||
                        ((secname.ToLowerInvariant() == "android" || secname.ToLowerInvariant() == "ios") && (GetV("Platforms") as string) == "All");
                    if (useSection)
                    {
                        XmlNodeList objnodes2 = secnode.SelectNodes("setting");
                        // The fallbacks reset for each section. The first setting with an existing
                        // image supplies the image for later settings in that section whose own
                        // image is missing.
                        string defaulticonsrc = string.Empty;
                        string defaultsplashsrc = string.Empty;
                        foreach (XmlNode nd in objnodes2) // setting
                        {
                            string id1 = common.GetNodeAtt(nd, "id");
                            bool showIcon = common.GetNodeAtt(nd, "icon") == "1";
                            if (showIcon)
                            {
                                string path = common.GetNodeAtt(nd, "path");
                                string file = common.GetNodeAtt(nd, "file");
                                string size = common.GetNodeAtt(nd, "size");
                                string src = GetV(id1).ToString();
                                // A missing source file counts as no image; an entry left with an
                                // empty source is later skipped because the file does not exist.
                                if (!File.Exists(src)) src = string.Empty;
                                if (!string.IsNullOrEmpty(src) && string.IsNullOrEmpty(defaulticonsrc)) defaulticonsrc = src;
                                if (!string.IsNullOrEmpty(file))
                                {
                                    if (string.IsNullOrEmpty(src)) src = defaulticonsrc;
                                    // Icon entries hold id, source, path, file and size in that
                                    // order; the generation loops below read them by index.
                                    string[] arr = { id1, src, path, file, size };
                                    icons.Add(arr);
                                }
                                // Sub-settings never set the fallback; they only use it when their
                                // own image is missing.
                                XmlNodeList objnodes3 = nd.SelectNodes("setting");
                                foreach (XmlNode nd2 in objnodes3) // sub setting
                                {
                                    id1 = common.GetNodeAtt(nd2, "id");
                                    path = common.GetNodeAtt(nd2, "path");
                                    file = common.GetNodeAtt(nd2, "file");
                                    size = common.GetNodeAtt(nd2, "size");
                                    if (!string.IsNullOrEmpty(file))
                                    {
                                        src = GetV(id1).ToString();
                                        if (!File.Exists(src)) src = string.Empty;
                                        if (string.IsNullOrEmpty(src)) src = defaulticonsrc;
                                        string[] arr = { id1, src, path, file, size };
                                        icons.Add(arr);
                                    }
                                }
                            }
                            // Splash
                            bool showSplash = common.GetNodeAtt(nd, "splash") == "1";
                            if (showSplash)
                            {
                                // The icon's sub settings reuse id1, so the setting's id is read again.
                                id1 = common.GetNodeAtt(nd, "id");
                                string path = common.GetNodeAtt(nd, "path");
                                string file = common.GetNodeAtt(nd, "file");
                                string width = common.GetNodeAtt(nd, "width");
                                string height = common.GetNodeAtt(nd, "height");
                                string src = GetV(id1).ToString();
                                if (!File.Exists(src)) src = string.Empty;
                                if (!string.IsNullOrEmpty(src) && string.IsNullOrEmpty(defaultsplashsrc)) defaultsplashsrc = src;
                                if (!string.IsNullOrEmpty(file))
                                {
                                    if (string.IsNullOrEmpty(src)) src = defaultsplashsrc;
                                    // Splash entries add width and height in place of the single
                                    // size.
                                    string[] arr = { id1, src, path, file, width, height };
                                    splashes.Add(arr);
                                }
                                XmlNodeList objnodes3 = nd.SelectNodes("setting");
                                foreach (XmlNode nd2 in objnodes3) // sub setting
                                {
                                    id1 = common.GetNodeAtt(nd2, "id");
                                    path = common.GetNodeAtt(nd2, "path");
                                    file = common.GetNodeAtt(nd2, "file");
                                    width = common.GetNodeAtt(nd2, "width");
                                    height = common.GetNodeAtt(nd2, "height");
                                    if (!string.IsNullOrEmpty(file))
                                    {
                                        src = GetV(id1).ToString();
                                        if (!File.Exists(src)) src = string.Empty;
                                        if (string.IsNullOrEmpty(src)) src = defaultsplashsrc;
                                        string[] arr = { id1, src, path, file, width, height };
                                        splashes.Add(arr);
                                    }
                                }
                            }
                        }

                        // Generate icons
                        foreach (string[] arr in icons)
                        {
                            string id = arr[0];
                            string filename = arr[3];
                            string imgsrc = arr[1];
                            // A test run lists an icon only when its source image exists. A real
                            // run makes it unless its entry has ItemGen turned off.
                            if (testrun)
                            {
                                if (File.Exists(imgsrc)) Project.ControlList.Add("@" + id, filename, true, "Create icon");
                            }
                            else
                            {
                                bool genicon = true;
                                if (Project.ControlList.ItemExist("@" + id)) genicon = Project.ControlList.Item("@" + id).ItemGen;
                                if (genicon && File.Exists(imgsrc))
                                {
                                    string path = arr[2];
                                    string icondest = OutDSN(path, filename);
                                    AGPVars.STATUS.SendMessage("Creating icon file '" + filename + "' in '" + path + "'...\r\n");
                                    // Icons are square, so the size is passed as both width and
                                    // height.
                                    AGPVars.ResizeAndCropImage(imgsrc, icondest, arr[4], arr[4], false);
                                }
                            }
                        }

                        // Genarate splash screen
                        foreach (string[] arr in splashes)
                        {
                            string id = arr[0];
                            string filename = arr[3];
                            string imgsrc = arr[1];
                            if (testrun)
                            {
                                if (File.Exists(imgsrc)) Project.ControlList.Add("@" + id, filename, true, "Create splash screen");
                            }
                            else
                            {
                                bool gensplash = true;
                                if (Project.ControlList.ItemExist("@" + id)) gensplash = Project.ControlList.Item("@" + id).ItemGen;
                                if (gensplash && File.Exists(imgsrc))
                                {
                                    string path = arr[2];
                                    string splashdest = OutDSN(path, filename);
                                    AGPVars.STATUS.SendMessage("Creating splash screen file '" + filename + "' in '" + path + "'...\r\n");
                                    // Splash screens use the separate width and height.
                                    AGPVars.ResizeAndCropImage(imgsrc, splashdest, arr[4], arr[5], false);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // VS project file
            foreach (AGPControl c in Project.Controls)
            {
                // Only the first control with id "@jsproj" (any case) is handled; the break ends
                // the search.
                if (c.CtrlID.ToLowerInvariant() == "@jsproj")
                {
                    if (testrun)
                    {
                        string filename = c.CtrlOFile + "." + c.CtrlOExt;
                        Project.ControlList.Add("@jsproj", filename, true, "VS project file");
                    }
                    else
                    {
                        bool gen = true;
                        if (Project.ControlList.ItemExist("@jsproj")) gen = Project.ControlList.Item("@jsproj").ItemGen;
                        if (gen)
                        {
                            tmp = common.ProperFolderName(AGPVars.TemplateFolder) + c.CtrlIFiles;
                            string dest = common.ProperFolderName(Project.Destination) + c.CtrlOFile + "." + c.CtrlOExt;
                            // The project file is created only when the template exists and the
                            // destination does not, so an existing project file is never
                            // overwritten.
                            if (File.Exists(tmp) && !File.Exists(dest))
                            {
                                AGPVars.STATUS.SendMessage("Creating VS project file...\r\n");
                                var str = common.LoadFile(tmp);
                                // The only placeholder filled in is the project id, lower-cased.
                                str = str.Replace("{PROJ.ProjID}", Project.ProjID.ToLowerInvariant());
                                SaveDataToFile(dest, str, false);
                            }
                        }
                    }
                    break;
                }
            }

            // Other settings nodes
            foreach (AGPControl c in Project.Controls) // Look for setting file
            {
                // Each "setting" control yields one output per app setting that passes the
                // control's condition.
                if (c.CtrlType.ToLowerInvariant() == "setting")
                {
                    string tmpl = GetTmpFileName(c);
                    tmpl = common.GetFileName(tmpl);
                    // The template's file name without extension becomes varname. Example:
                    // "config.json" gives "config".
                    string varname = common.GetFileNameWithoutExtension(tmpl);
                    foreach (AGPAppSetting appsetting in Project.AppSettings)
                    {
                        // Set before CheckCond so that "setting/id" and "setting/type" conditions
                        // see this app setting; after the loop it is left at the last one.
                        AGPVars.AppSetting = appsetting;
                        bool conditionvalid = CheckCond(c.CtrlCond);
                        if (conditionvalid)
                        {
                            // Example: control "config", setting "prod" and output
                            // "app.{AppSettingId}" with extension "json" give the list id
                            // "config_prod" and the file "app.prod.json".
                            string ctrlId = c.CtrlID + "_" + appsetting.AppSettingID;
                            string filename = (c.CtrlOFile + "." + c.CtrlOExt).Replace("{AppSettingId}", appsetting.AppSettingID);
                            if (testrun)
                            {
                                Project.ControlList.Add(ctrlId, filename, true, string.Empty);
                            }
                            else
                            {
                                conditionvalid = true;
                                // Without a ControlList entry the file is produced by default.
                                if (Project.ControlList.ItemExist(ctrlId)) conditionvalid = Project.ControlList.Item(ctrlId).ItemGen;
                                if (conditionvalid)
                                {
                                    string outf = OutDSN(GetFolder(c.CtrlOFolderID, c.CtrlOFolder), filename);
                                    string name = common.GetFileName(outf);
                                    // The file is not written here. A generateFile call is added
                                    // to objNodeJsScript instead, with varname inserted unquoted
                                    // and the other arguments escaped as script strings.
                                    objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(outf) + "', '" + AGPVars.JsEncode(name) + "', " + varname + ", '" + AGPVars.JsEncode(c.CtrlID) + "', null, null, '" + AGPVars.JsEncode(appsetting.AppSettingID) + "');\r\n");
                                }
                            }
                        }
                    }
                }
            }

            // User file folder
            if (!string.IsNullOrEmpty(Project.UserFileFolder) && Directory.Exists(Project.UserFileFolder))
            {
                // Without a "_userfiles" folder control, user files go to "www/userfiles". The
                // path is placed under Project.Destination with its slashes turned into
                // backslashes.
                string destUserFileFolder = GetFolderByID("_userfiles");
                if (string.IsNullOrEmpty(destUserFileFolder)) destUserFileFolder = "www/userfiles";
                if (testrun)
                {
                    Project.ControlList.Add("@userfiles", destUserFileFolder, true, "User files");
                }
                else
                {
                    bool gen = true;
                    if (Project.ControlList.ItemExist("@userfiles")) gen = Project.ControlList.Item("@userfiles").ItemGen;
                    if (gen)
                    {
                        string src = Project.UserFileFolder;
                        string dest = common.ProperFolderName(Project.Destination) + destUserFileFolder.Replace("/", "\\");
                        CopyAllFilesAndFolders(src, dest, true);
                    }
                }
            }

            return ret;
        }
    }
}
