/*
 * Exports one project table's rows to a JSON file and copies the files named in its image,
 * thumbnail and BLOB columns into output folders. ConvertTableToFile builds the statement through
 * TableSQL and SelectSQL, runs it on the shared ewsqlqry query and walks the rows twice. The first
 * pass calls ProcessImage with Create false to delete earlier copies of non-BLOB image files. The
 * second pass writes each row and calls ProcessImage again to copy or resize files and collect the
 * names the JSON refers to. Folders holds the image, media and other-file output folders in that
 * order, and ClearFolders empties them beforehand.
 */
using LibGit2Sharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using System.Xml.Serialization;
using Newtonsoft.Json;				// Newtonsoft.Json

namespace DORLERO
{
	internal class AGPConvert
	{
		/// <summary>
		/// One query object serves every statement in this class: each method sets its SQL, opens
		/// it, reads it and closes it, so one method's query must be closed before another method
		/// sets new SQL.
		/// </summary>
		ewsqlx2.ewSQLQuery ewsqlqry = AGPVars.EWSQLQUERY;

		// The data queries run on the project's database.
		internal AGPConvert()
		{
			// OdbcConnectionString returns an empty string for MySQL, PostgreSQL and Oracle
			// databases, so for those types this query gets no ODBC connection string.
			ewsqlqry.ConnectionString = AGPVars.PROJ.DB.OdbcConnectionString();
		}

        /// <summary>
        /// The first folder is the image folder, whose copies live in its list and view subfolders,
        /// so only those two are emptied there; every later folder is emptied whole. The folders
        /// themselves are kept, only their contents go.
        /// </summary>
        internal void ClearFolders(List<string> Folders)
        {
            int c = 0;
            foreach (string f in Folders)
            {
                c += 1;
                if (c == 1) {
                    string dFolder = common.ProperFolderName(f) + "list";
                    ClearFolder(dFolder);
                    dFolder = common.ProperFolderName(f) + "view";
                    ClearFolder(dFolder);
                } else {
                    ClearFolder(f);
                }
            }
        }
        /// <summary>
        /// Deletes every file, then recurses into each subfolder before deleting it, so Folder
        /// itself is left in place; a folder that does not exist is skipped.
        /// </summary>
        private void ClearFolder(string Folder)
        {
            if (Directory.Exists(Folder))
            {
                DirectoryInfo objects = new DirectoryInfo(Folder);
                foreach (FileInfo fi in objects.GetFiles())
                    fi.Delete();
                foreach (DirectoryInfo di in objects.GetDirectories())
                {
                    ClearFolder(di.FullName);
                    di.Delete(true);
                }
            }
        }
        /// <summary>
        /// Returns true when the table's SELECT yields no row, and also when no SQL can be built or
        /// the query fails. ProjErr is cleared first, so after a success it is empty; after a
        /// failure it holds the SQL and the error message.
        /// </summary>
        internal bool TableIsEmpty(AGPTable Tbl)
		{
			string strSQLQry = TableSQL(Tbl);
			if (string.IsNullOrEmpty(strSQLQry)) return true;
			bool rst = true;
			try
			{
				AGPVars.PROJ.ProjErr = string.Empty;
				ewsqlqry.SQL = strSQLQry;
				ewsqlqry.Open();
				ewsqlqry.First();
				rst = ewsqlqry.Eof;
				ewsqlqry.Close();
			}
			catch (Exception ex)
			{
				AGPVars.PROJ.ProjErr = "Load SQL failed.\r\nSQL: " + strSQLQry + "\r\nError message: " + ex.Message;
			}
			return rst;
		}

        /// <summary>
        /// Only TABLE and VIEW get a built SELECT, and CUSTOMVIEW gets its stored SQL as given; any
        /// other type returns an empty string, which callers read as nothing to query.
        /// </summary>
        private string TableSQL(AGPTable Tbl)
		{
			string QuoteS = AGPVars.PROJ.DB.DBQuoteS, QuoteE = AGPVars.PROJ.DB.DBQuoteE;

			string strSQLQry = string.Empty;
			if (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW")
			{
				if (!string.IsNullOrEmpty(Tbl.TblSchema))
					strSQLQry = "SELECT " + SelectSQL(Tbl) + " FROM " + AGPVars.QuotedName(Tbl.TblSchema, QuoteS, QuoteE) + "." + AGPVars.QuotedName(Tbl.TblName, QuoteS, QuoteE);
				else
					strSQLQry = "SELECT " + SelectSQL(Tbl) + " FROM " + AGPVars.QuotedName(Tbl.TblName, QuoteS, QuoteE);
				// Pass k picks every field whose FldOrderBy equals k, in field sequence, so ranks
				// 1 to FieldCount set the ORDER BY. For example, B with rank 1 and A with rank 2
				// and FldOrder DESC give ORDER BY B, A DESC; a field with rank 0, or one above the
				// field count, is left out.
				string OrderSQL = string.Empty;
				int c = 0;
				int j = Tbl.FieldCount;
				for (int k = 1; k <= j; k++)
				{
					for (int l = 1; l <= j; l++)
					{
						AGPField tf = Tbl.FieldSeq(l);
						if (tf.FldOrderBy == k)
						{
							c++;
							if (c != k)
								tf.FldOrderBy = k;
							if (!(string.IsNullOrEmpty(OrderSQL))) OrderSQL += ", ";
							OrderSQL += AGPVars.QuotedName(tf.FldName, QuoteS, QuoteE);
							if (!string.IsNullOrEmpty(tf.FldOrder))
								OrderSQL = OrderSQL + " " + tf.FldOrder;
						}
					}
				}
				string Flt = AGPVars.doublequote(Tbl.TblFilter, 0);
				if (!string.IsNullOrEmpty(Flt)) strSQLQry = strSQLQry + " WHERE " + Flt;
				// Explicit order fields take precedence; TitleField orders the rows only when no
				// field has a rank in range.
				if (!string.IsNullOrEmpty(OrderSQL))
					strSQLQry = strSQLQry + " ORDER BY " + OrderSQL;
				else if (!string.IsNullOrEmpty(Tbl.TitleField))
					strSQLQry = strSQLQry + " ORDER BY " + AGPVars.QuotedName(Tbl.TitleField, QuoteS, QuoteE);

			}
			else if (Tbl.TblType == "CUSTOMVIEW")
			{
				strSQLQry = Tbl.TblCustomSQL;
			}
			return strSQLQry;
		}

		/// <summary>
		/// Lists the quoted names of the fields marked FldSupport, in sequence order. When none is
		/// marked it selects *, which returns every column of the table.
		/// </summary>
		internal string SelectSQL(AGPTable Tbl)
		{
			string QuoteS = AGPVars.PROJ.DB.DBQuoteS, QuoteE = AGPVars.PROJ.DB.DBQuoteE;

			string sRet = string.Empty;
			int j = Tbl.FieldCount;
			for (int k = 1; k <= j; k++)
			{
				AGPField tf = Tbl.FieldSeq(k);
				if (tf.FldSupport) { 
					if (!string.IsNullOrEmpty(sRet)) sRet += ", ";
					sRet += AGPVars.QuotedName(tf.FldName, QuoteS, QuoteE);
				}
			}
			if (string.IsNullOrEmpty(sRet)) sRet = "*";
			return sRet;
		}

        /// <summary>
        /// Returns false only when no SQL can be built. Query and file errors inside the loops are
        /// caught, the JSON buffered so far is still written, and the error is sent to STATUS, so
        /// true means the file was written, not that every row was.
        /// </summary>
        internal bool ConvertTableToFile(AGPTable Tbl, List<string> Folders, string sOutFn)
		{
			string strSQLQry = TableSQL(Tbl);
			if (string.IsNullOrEmpty(strSQLQry)) return false;

			if (File.Exists(sOutFn)) File.Delete(sOutFn);

			List<string> strBuf = new List<string>();
			// j counts the records written, starting at 1 for the first, and is passed to
			// ProcessImage and GetFldValue as the record number; k is the index of the last
			// column.
			int j = 0, k = 0;
			string s = string.Empty;
			string err = string.Empty;
			try
			{
				ewsqlqry.SQL = strSQLQry;
				ewsqlqry.Open();
				bool Eof = true;
				ewsqlqry.First();
				if (!(ewsqlqry.Eof))
				{
					k = ewsqlqry.FieldCount - 1;
					Eof = false;
				}
				// 1st loop: remove media files already in the output folders
				while (!Eof)
				{
					for (int i = 0; i <= k; i++)
					{
						string fName = ewsqlqry.GetName(i), fParm = string.Empty, fViewTag = string.Empty, fFormat = string.Empty;
						int fDataType = 0;
						// A column with no matching AGPField, such as one produced by custom SQL,
						// keeps the empty strings and data type 0 set above.
						GetFldProp(Tbl, i, fName, ref fParm, ref fViewTag, ref fFormat, ref fDataType);
						// The Binary class marks a BLOB column; its value is written as a file name
						// list but it skips the upload folder search.
						bool isBLOB = fDataType == (int)AGPVars.eDBFldType.Binary;
						string imageSrc = string.Empty;
						// BLOB columns are left out of this pass; ProcessImage deletes and
						// rebuilds their image copies in the second pass instead.
						if (!isBLOB && (fViewTag == "IMAGE" || fName == Tbl.ThumbnailField || fName == Tbl.ThumbnailListField))
						{
							imageSrc = AGPVars.PROJ.UploadPath;
							if (!string.IsNullOrEmpty(imageSrc) && !imageSrc.EndsWith(";")) imageSrc += ";";
							if (Tbl.FieldExist(fName)) imageSrc += Tbl.FieldItem(fName).FldUploadPath;
							ProcessImage(Tbl, fName, fParm, i, Folders, j, isBLOB, imageSrc, false);
						}
					}
					ewsqlqry.Next();
					Eof = ewsqlqry.Eof;
				}

				// 2nd loop: write the records as json
				ewsqlqry.First();
				s = "[";
				strBuf.Add(s);
				Eof = true;
				if (!(ewsqlqry.Eof))
				{
					k = ewsqlqry.FieldCount - 1;
					Eof = false;
				}
				while (!Eof)
				{
					j++;
					// Each record after the first is opened with "},{", and the closing "}]" is
					// written only when at least one record was, so an empty result gives "["
					// followed by "]".
					if (j == 1) s = "{\r\n"; else if (j > 1) s = "},{\r\n";
					strBuf.Add(s);
					for (int i = 0; i <= k; i++)
					{
						string fName = ewsqlqry.GetName(i);

						string fParm = string.Empty, fViewTag = string.Empty, fFormat = string.Empty;
						int fDataType = 0;
						GetFldProp(Tbl, i, fName, ref fParm, ref fViewTag, ref fFormat, ref fDataType);
						bool isBLOB = fDataType == (int)AGPVars.eDBFldType.Binary;

						string imageSrc = string.Empty;

						// if image field or media fields - write array of image names
						if (isBLOB || (fViewTag == "IMAGE" || fName == Tbl.ThumbnailField || fName == Tbl.ThumbnailListField))
						{
							if (isBLOB)
							{
								imageSrc = string.Empty;
							}
							else
							{
								imageSrc = AGPVars.PROJ.UploadPath;
								if (!string.IsNullOrEmpty(imageSrc) && !imageSrc.EndsWith(";")) imageSrc += ";";
								if (Tbl.FieldExist(fName)) imageSrc += Tbl.FieldItem(fName).FldUploadPath;
							}

							List<string> ImageList = ProcessImage(Tbl, fName, fParm, i, Folders, j, isBLOB, imageSrc);

							string ImagesJson = string.Empty;
							// A column with no files, or only empty names, is written as null;
							// otherwise its names form a JSON array of strings, such as
							// ["2/photo.jpg"].
							if (ImageList.Count == 0) 
							{
								ImagesJson = "null";
							}
							else
							{
								foreach (string item in ImageList)
                                {
									if (!string.IsNullOrEmpty(item))
									{
										if (!string.IsNullOrEmpty(ImagesJson)) ImagesJson += ",";
										ImagesJson = ImagesJson + "\"" + AGPVars.JsEncode2(item) + "\"";
									}
								}
								if (string.IsNullOrEmpty(ImagesJson)) ImagesJson = "null"; else ImagesJson = "[" + ImagesJson + "]";
							}
							s = JSONName(fParm) + ": " + ImagesJson;
						}
						else
						{
							// Every other column is read by position and formatted by its table
							// field's data type through JSONValue.
							object fVal = GetFldValue(Tbl, fName, j, i);
							s = JSONName(fParm) + ": " + JSONValue(fVal, fDataType, fFormat);
						}
						// Every member but the last of a record is followed by a comma, keeping
						// each object valid JSON.
						if (i < k) s = s + ",";
						s = s + "\r\n";
						strBuf.Add(s);
					}
					ewsqlqry.Next();
					Eof = ewsqlqry.Eof;
				}
				if (j == 0) s = "]\r\n"; else s = "}]\r\n";
				strBuf.Add(s);

            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
			finally
			{
				// The query is closed whether or not an error occurred, before the buffer is
				// written out.
				ewsqlqry.Close();
			}

            using (StreamWriter outputFile = new StreamWriter(sOutFn, false, Encoding.UTF8))
            {
				outputFile.Write(string.Join(string.Empty, strBuf.ToArray()));
            }
                if (!string.IsNullOrEmpty(err)) AGPVars.STATUS.SendMessage("Table '" + Tbl.TblName + "': create json error - " + err + ".\r\n", true);

			return true;
		}
		/// <summary>
		/// Any read error gives null and a warning naming the record number, so one bad value does
		/// not stop the export.
		/// </summary>
		private object GetFldValue(AGPTable Tbl, string FldName, int RecCnt, int idx)
		{
			object rslt = null;
			try
			{
				rslt = ewsqlqry.GetValue(idx);
			}
			catch
			{
				rslt = null;
				AGPVars.STATUS.SendMessage("Warning: Table '" + Tbl.TblName + "' Field '" + FldName + "': Get value failed for record " + RecCnt + ". Value reset to null.\r\n", false);
			}
			return rslt;
		}
		/// <summary>
		/// When no table field has this column's name, the ref arguments keep the caller's values
		/// and false is returned; the callers here do not check it.
		/// </summary>
		private bool GetFldProp(AGPTable Tbl, int idx, string FldName, ref string FldParm, ref string FldViewTag, ref string FldFormat, ref int FldDataType)
		{
			AGPField f = Tbl.FieldItem(FldName);
			if (f != null)
			{
				FldParm = f.FldParm;
				FldViewTag = f.FldViewTag;
				FldFormat = f.FldFormat;
				FldDataType = AGPVars.GetFieldType(f.FldType);
				return true;
			}
			else
				return false;
		}

        private string JSONName(string Name)
        {
            return "\"" + AGPVars.JsEncode2(Name) + "\"";
        }
        /// <summary>
        /// Null and DBNull give the JSON literal null; types not handled below are written as JSON
        /// strings.
        /// </summary>
        private string JSONValue(object FldVal, int FldDataType, string FldFormat)
		{
			if (FldVal == null || FldVal == DBNull.Value)
            {
                return "null";
			} 
			else if (FldDataType == (int)AGPVars.eDBFldType.Integer || FldDataType == (int)AGPVars.eDBFldType.Float)
			{
				// Integer and Float values are written bare as JSON numbers, in the invariant
				// culture's format whatever the system's culture.
				return Convert.ToString(FldVal, System.Globalization.CultureInfo.InvariantCulture);
			}
            else if (FldDataType == (int)AGPVars.eDBFldType.DateTime)
            {
				DateTime dt = Convert.ToDateTime(FldVal);
				// The date's own components are zero-padded and Z is appended, with no time-zone
				// conversion; fractions of a second are dropped.
				string s = common.ZeroPad(dt.Year, 4) + "-" + common.ZeroPad(dt.Month, 2) +"-" + common.ZeroPad(dt.Day, 2) + "T" + common.ZeroPad(dt.Hour, 2) + ":" + common.ZeroPad(dt.Minute, 2) + ":" + common.ZeroPad(dt.Second, 2) + "Z";
                return "\"" + AGPVars.JsEncode2(s) + "\"";
			}
            else if (FldDataType == (int)AGPVars.eDBFldType.Boolean)
            {
				try
				{
					bool b = Convert.ToBoolean(FldVal);
					return b ? "true" : "false";
				}
				catch
				{
					// A value that cannot be converted to a boolean is written as false.
					return "false";
				}
			} else
			{
				return "\"" + AGPVars.JsEncode2(Convert.ToString(FldVal)) + "\"";
			}
		}

        /// <summary>
        /// For one column of the current row, resolves the file names the value holds, then creates
        /// or deletes their output copies as Create says, and returns the names the JSON uses.
        /// Folders gives the image, media and other-file destinations at positions 0, 1 and 2; a
        /// missing position leaves an empty destination.
        /// </summary>
        private List<string> ProcessImage(AGPTable Tbl, string FldName, string FldParm, int idx, List<string> Folders, int Seq, bool IsBlobField, string SrcFolder, bool Create = true)
		{
			object fDataV = null;
			List<string> Fns = new List<string>(), SubFolders = new List<string>(), Images = new List<string>();
			string DstFolder = string.Empty, DstFolderMedia = string.Empty, DstFolderFiles = string.Empty;

			if (!(Folders.Count < 1)) DstFolder = Folders.ElementAt(0);
			if (!(Folders.Count < 2)) DstFolderMedia = Folders.ElementAt(1);
			if (!(Folders.Count < 3)) DstFolderFiles = Folders.ElementAt(2);

			if (IsBlobField)
			{
				fDataV = GetFldValue(Tbl, FldName, Seq, idx);
				if (fDataV != null)
				{
					string fImageS = Convert.ToString(fDataV);
					Fns.Add(fImageS);
					SubFolders.Add("b");
				}
			}
			else
			{
				fDataV = GetFldValue(Tbl, FldName, Seq, idx);
				if (fDataV != null)
				{
					AGPProject.AGProperty T = AGPVars.PROJ.Properties.Find(p => p.Id == "UploadMultipleSeparator");
					if (T!= null && !string.IsNullOrEmpty(Convert.ToString(T.Value)))
                    {
						// A value is split on the first character of the UploadMultipleSeparator
						// property, e.g. with "," the value "a.jpg,b.jpg" names two files; without
						// that property the whole value is one name.
						Fns = Convert.ToString(fDataV).Split(Convert.ToString(T.Value)[0]).ToList();
                    } else {
						Fns.Add(Convert.ToString(fDataV));
                    }
				}
				for (int i = 0; i < Fns.Count; i++)
				{
					string imgSS = Fns[i], imgSF = string.Empty;
					string imgFn = common.GetFileName(imgSS);
					if (!System.IO.File.Exists(imgSS))
					{
						// A name that is not an existing path is looked up in each upload folder;
						// imgSF gets the folder's position when it is not the first.
						imgSS = GetImageSource(SrcFolder, imgSS, ref imgSF);
						// An unfound file stays in Fns as an empty entry so that Fns and
						// SubFolders stay aligned by index; the loop below skips it.
						if (!System.IO.File.Exists(imgSS))
						{
							AGPVars.STATUS.SendMessage("Media file not found: " + imgFn + "\r\n", true);
							imgSS = string.Empty;
							imgSF = string.Empty;
						}
					}
					Fns[i] = imgSS;
					SubFolders.Add(imgSF);
				}
			}

			for (int i = 0; i < Fns.Count; i++)
			{
				string imgS = Fns[i], imgSF = SubFolders[i];
				if (!string.IsNullOrEmpty(imgS))
				{
					imgS = imgS.Replace("/", "\\");
					string imgSS = imgS;
					string imgDS = string.Empty;
					// The output name is the base name passed through strfieldName plus the
					// original extension.
					string imgFn = common.GetFileNameWithoutExtension(imgS), imgExt = common.GetFileExtension(imgS); imgFn = AGPVars.strfieldName(imgFn, "") + "." + imgExt;

					// An image gets two copies: a cropped thumbnail in the list folder and a
					// resized image in the view folder, each under the same subfolder as its
					// source.
					if (IsImageExt(imgExt))
                    {
						string DFL = common.ProperFolderName(DstFolder), DFolderList = DFL + "list";
						if (!string.IsNullOrEmpty(imgSF)) DFolderList = common.ProperFolderName(DFolderList) + imgSF;
						common.ForceFolder(DFolderList);
						imgDS = common.ProperFolderName(DFolderList) + imgFn;
						if (Create)
						{
							AGPProject.AGProperty p = AGPVars.PROJ.PropertyItem("ThumbnailWidth");
							// A missing or zero size property gives 80, so with neither property
							// set the list thumbnail is 80 by 80.
							string tWidth = p != null ? p.Value.ToString() : "0"; if (tWidth == "0") tWidth = "80";
							p = AGPVars.PROJ.PropertyItem("ThumbnailHeight");
							string tHeight = p != null ? p.Value.ToString() : "0"; if (tHeight == "0") tHeight = "80";
							// A BLOB copy is deleted first and so always rebuilt; for other files
							// an existing copy is kept and not refreshed.
							if (IsBlobField && System.IO.File.Exists(imgDS)) System.IO.File.Delete(imgDS);
							if (!System.IO.File.Exists(imgDS)) AGPVars.ResizeAndCropImage(imgSS, imgDS, tWidth, tHeight, false);
						}
						else
                        {
							if (System.IO.File.Exists(imgDS)) System.IO.File.Delete(imgDS);
                        }
						string DFolderView = DFL + "view";
						if (!string.IsNullOrEmpty(imgSF)) DFolderView = common.ProperFolderName(DFolderView) + imgSF;
						common.ForceFolder(DFolderView);
						// The view copy takes the list copy's file name, so both folders hold the
						// same name.
						imgFn = common.GetFileName(imgDS);
						imgDS = common.ProperFolderName(DFolderView) + imgFn;
						if (Create)
						{
							AGPProject.AGProperty p = AGPVars.PROJ.PropertyItem("ThumbnailWidthView");
							// Unlike the height, which defaults to 375, an unset view width stays
							// "0" when passed to ResizeImage.
							string tWidthV = p != null ? p.Value.ToString() : "0";
							p = AGPVars.PROJ.PropertyItem("ThumbnailHeightView");
							string tHeightV = p != null ? p.Value.ToString() : "0"; if (tHeightV == "0") tHeightV = "375";
							if (IsBlobField && System.IO.File.Exists(imgDS)) System.IO.File.Delete(imgDS);
							if (!System.IO.File.Exists(imgDS)) AGPVars.ResizeImage(imgSS, imgDS, tWidthV, tHeightV, IsBlobField);
						}
						else
                        {
							if (System.IO.File.Exists(imgDS)) System.IO.File.Delete(imgDS);
                        }
					}
					else if (IsMediaExt(imgExt))
					{
						string DFolder = common.ProperFolderName(DstFolderMedia);
						if (!string.IsNullOrEmpty(imgSF)) DFolder += common.ProperFolderName(imgSF);
						common.ForceFolder(DFolder);
						imgDS = DFolder + imgFn;
						if (Create)
						{
							if (!System.IO.File.Exists(imgDS)) System.IO.File.Copy(imgSS, imgDS, true);
						}
						else
                        {
							if (System.IO.File.Exists(imgDS)) System.IO.File.Delete(imgDS);
                        }
					}
					else
					{
						// Any other extension goes to the third folder, again copied only when no
						// copy exists yet.
						string DFolderFiles = common.ProperFolderName(DstFolderFiles);
						if (!string.IsNullOrEmpty(imgSF)) DFolderFiles += common.ProperFolderName(imgSF);
						common.ForceFolder(DFolderFiles);
						imgDS = DFolderFiles + imgFn;
						if (Create)
                        {
							if (!System.IO.File.Exists(imgDS)) System.IO.File.Copy(imgSS, imgDS, true);
						}
						else
						{
							if (System.IO.File.Exists(imgDS)) System.IO.File.Delete(imgDS);
						}
					}
					imgFn = common.GetFileName(imgDS);
					// The returned name carries its subfolder, e.g. "2/photo.jpg" for a file found
					// in the second upload folder, or "b/..." for a BLOB value.
					if (!string.IsNullOrEmpty(imgSF)) imgFn = imgSF + "/" + imgFn;
					Images.Add(imgFn);
				}
			}
			return Images;
		}
		
		private string GetImageSource(string sFolderList, string sImageSrc, ref string sImageSubFolder)
		{
			string[] FolderList = sFolderList.Split(';');
			int c = 0;
			sImageSubFolder = "";
			foreach (string folder in FolderList)
			{
				if (!string.IsNullOrEmpty(folder))
				{
					c++;
					string src_image = common.ProperFolderName(folder) + sImageSrc;
					if (System.IO.File.Exists(src_image))
					{
						if (c > 1) sImageSubFolder = c.ToString();
						return src_image;
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Appends _1, _2 and so on to the base name until the path is free, e.g. with a.jpg and
		/// a_1.jpg present it returns a_2.jpg.
		/// </summary>
		private string GetUniqueFileName(string sFile)
		{
			// add a file index until the name is not taken
			string folder = common.GetFilePath(sFile);
			string fn = common.GetFileNameWithoutExtension(sFile);
			string extn = common.GetFileExtension(sFile);

			string newFile = sFile;
			int c = 1;
			while (System.IO.File.Exists(newFile))
			{
				newFile = common.ProperFolderName(folder) + fn + "_" + c + "." + extn;
				c++;
			}
			return newFile;
		}
		/// <summary>
		/// The extension is compared without a leading dot and without regard to case.
		/// </summary>
		private bool IsImageExt(string Ext)
		{
			return Ext.ToLowerInvariant() == "png" || Ext.ToLowerInvariant() == "jpg" || Ext.ToLowerInvariant() == "jpeg" || Ext.ToLowerInvariant() == "gif" || Ext.ToLowerInvariant() == "bmp";
		}
		private bool IsMediaExt(string Ext)
		{
			return Ext.ToLowerInvariant() == "mp3" || Ext.ToLowerInvariant() == "wav" || Ext.ToLowerInvariant() == "mp4" || Ext.ToLowerInvariant() == "webm";
		}
	}
}
