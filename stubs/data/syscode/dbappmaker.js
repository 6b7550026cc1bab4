// Stand-in for the maker's system module (syscode): the globals that the scripts the engine
// generates call. The main script loads it with a bare require(), so all of it is global; the
// module also exports dbam.
var fs = require("fs");
var path = require("path");

// The engine writes Windows paths; elsewhere '\' becomes '/'.
function nativePath(p) {
	return (process.platform == "win32") ? p : String(p).replace(/\\/g, "/");
}

// Collects the text of a page.
function stringBuilder() {
	this.parts = [];
}
stringBuilder.prototype.Append = function (s) {
	if (s !== undefined && s !== null) this.parts.push(String(s));
	return this;
};
stringBuilder.prototype.ToString = function () {
	return this.parts.join("");
};

var dbam = {
	// The indentation of the function block being written; the generated scripts set it before
	// a block that stands on its own line, so the block can indent its further lines.
	indentWrk: "",

	// What an "include" session inserts: the text of a template file, as it is. parm is the
	// session's parm attribute, not used here.
	IncludeFile: function (file, parm) {
		return fs.readFileSync(path.join(templateFolder(), nativePath(file)), "utf8");
	}
};

// The unzipped template: the engine keeps it in the Script folder beside the cache folder that
// holds this module, or in the subfolder of it that holds control.xml.
function templateFolder() {
	var dir = path.join(__dirname, "..", "Script");
	if (fs.existsSync(path.join(dir, "control.xml"))) return dir;
	var sub = fs.readdirSync(dir).map(function (d) { return path.join(dir, d); }).find(function (d) {
		return fs.existsSync(path.join(d, "control.xml"));
	});
	return sub || dir;
}

function getCtrlObj(ctrlId) {
	return CONTROLS.find(function (c) { return c.CtrlID == ctrlId; }) || null;
}

// The main script sets totalFileCount (two steps a file) and fileCount.
function showProgress() {
	if (typeof totalFileCount != "number" || totalFileCount <= 0) return;
	fileCount++;
	console.log("\x1b[32m" + Math.min(100, Math.round(fileCount * 100 / totalFileCount)) + "%\x1b[0m");
}

// Writes what func returns to outFile. Before func runs, the control, table, field and app
// setting named become the globals CTRL, TABLE, FIELD and SETTING that the templates read.
function generateFile(outFile, fileName, func, ctrlId, tableName, fieldName, appSettingId) {
	global.CTRL = getCtrlObj(ctrlId);
	global.TABLE = tableName ? (DB.Tables.find(function (t) { return t.TblName == tableName; }) || null) : null;
	global.FIELD = (TABLE && fieldName) ? (TABLE.Fields.find(function (f) { return f.FldName == fieldName; }) || null) : null;
	global.SETTING = appSettingId ? ((PROJ.AppSettings || []).find(function (s) { return s.AppSettingID == appSettingId; }) || null) : null;
	console.log("Generating " + fileName + "...");
	showProgress();
	var file = nativePath(outFile);
	fs.mkdirSync(path.dirname(file), { recursive: true });
	fs.writeFileSync(file, func());
	showProgress();
}

// The output folder, as the engine's GetFolder and OutDSN give it: a folder control's folder
// when ofolderid names one, under AppRootFolder when it starts with "~/", else under Destination.
function outFolder(ctrl) {
	var folder = ctrl.CtrlOFolder;
	if (ctrl.CtrlOFolderID) {
		var f = CONTROLS.find(function (c) {
			return c.CtrlType.toLowerCase() == "folder" && c.CtrlID.toLowerCase() == ctrl.CtrlOFolderID.toLowerCase();
		});
		folder = f ? f.CtrlOFolder : "";
		if (ctrl.CtrlOFolder) folder += (/[\\\/]$/.test(folder) ? "" : "/") + ctrl.CtrlOFolder;
	}
	var root = PROJ.Destination;
	if (/^~[\\\/]/.test(folder)) {
		root = PROJ.AppRootFolder;
		folder = folder.substr(2);
	}
	return path.join(nativePath(root), nativePath(folder));
}

// The output file name, as the engine's GetFileNameByCtrl gives it for "other", "table" and
// "report" controls: tblVar joined with ofile by the project's naming type, then "." oext.
function outFileName(ctrl, tblVar) {
	var ext = (ctrl.CtrlOExt == "*") ? "html" : ctrl.CtrlOExt;
	var s = tblVar, sep = PROJ.OutputNameExt;
	switch (PROJ.OutputNameType.toLowerCase()) {
		case "prefix": s = sep + s + ctrl.CtrlOFile; break;
		case "infix": s = s ? s + sep + ctrl.CtrlOFile : ctrl.CtrlOFile; break;
		case "suffix": s = s + ctrl.CtrlOFile + sep; break;
		default: s = s + ctrl.CtrlOFile;
	}
	if (PROJ.OutputNameLCase) {
		s = s.toLowerCase();
		ext = ext.toLowerCase();
	}
	return ext ? s + "." + ext : s;
}

// True when a generate list ("id=1,id2=0", as the engine saves it) marks the item on.
function marked(list, item) {
	return (list || "").split(",").indexOf(item + "=1") >= 0;
}

// Writes the pages the engine's generate lists mark on (it lists only the items whose table kind
// and condition hold): an "other" control once when OtherGenList marks it, a "table" or "report"
// control once for each table whose TblGenList marks it; the list of a table neither generated
// nor given units is an old one and is not read. Each page goes through the function the main
// script made global under the control's cache file name.
function generateAllFiles() {
	CONTROLS.forEach(function (ctrl) {
		var type = ctrl.CtrlType.toLowerCase();
		var func = global[ctrl.CtrlID.replace(/\./g, "_") + ctrl.CtrlTagExt];
		var item = ctrl.CtrlID + (ctrl.CtrlTagExt ? "_" + ctrl.CtrlTagExt : "");
		if (typeof func != "function") return;
		if (type == "other" && marked(PROJ.OtherGenList, item)) {
			var name = outFileName(ctrl, "");
			generateFile(path.join(outFolder(ctrl), name), name, func, ctrl.CtrlID);
		} else if (type == "table" || type == "report") {
			DB.Tables.forEach(function (tbl) {
				if ((!tbl.TblGen && !tbl.TblSysGenUnits) || !marked(tbl.TblGenList, item)) return;
				var name = outFileName(ctrl, tbl.TblVar);
				generateFile(path.join(outFolder(ctrl), name), name, func, ctrl.CtrlID, tbl.TblName);
			});
		}
	});
}

global.stringBuilder = stringBuilder;
global.dbam = dbam;
global.getCtrlObj = getCtrlObj;
global.generateFile = generateFile;
global.generateAllFiles = generateAllFiles;
module.exports = dbam;
