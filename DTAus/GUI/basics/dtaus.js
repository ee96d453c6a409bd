// Functions that DTAUSmacher calls with InvokeScript, and those that the table's cells call.

function initPageOnLoad(version) {
	document.getElementById('VERSION').innerHTML = version;
}

function updateWelcomeInfo(cookie, version) {
	document.getElementById('WELCOMEINFO').innerHTML = 'Version ' + version + ', Installation ' + cookie;
}

function updateUseAusfuehrDatum(use) {
	document.getElementById('USEAUSFUEHRDATUM').checked = use;
}

function showRecord(html) {
	document.getElementById('RECORDDETAILS').innerHTML = html;
}

function editItem(el) {
	el.readOnly = false;
	el.className = 'enabled';
}

function editItemQuit(el) {
	el.readOnly = true;
	el.className = 'disabled';
}

// Enter keeps the edit, Escape takes it back; both end it.
function editItemKeyDown(el, event) {
	if (event.keyCode == 27) {
		el.value = el.defaultValue;
	}
	if (event.keyCode == 13 || event.keyCode == 27) {
		el.blur();
	}
}

// The row's id is the record's index, and the hidden input beside the cell names its field.
function editItemChanged(el) {
	window.external.onRecordEdited(parseInt(el.parentNode.parentNode.id), el.nextSibling.value, el.value);
}
