// Field editing of EditFieldsFilter and EditFieldsGrid: ticks are kept until Save; moves are stored at once
// and the list is re-rendered with btnReload. Calls the web API WebApi/Data.asmx.
var webServicePath = window.webServicePath || '/WebApi/Data.asmx';
var fieldChanges = [];

function fieldCall(method, data, done) {
    var request = new XMLHttpRequest();
    request.open('POST', webServicePath + '/' + method);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.onload = function () { done(request.status === 200 && request.responseText.indexOf('>true<') > 0); };
    request.send(Object.keys(data).map(function (k) { return k + '=' + encodeURIComponent(data[k]); }).join('&'));
}

function ffChanged(checkbox, moduleId, fieldId) {
    fieldChanges.push({ moduleID: moduleId, fieldID: fieldId, setting: 'IsFilter', value: checkbox.checked });
}

function gfChanged(checkbox, moduleId, fieldId) {
    fieldChanges.push({ moduleID: moduleId, fieldID: fieldId, setting: 'IsGrid', value: checkbox.checked });
}

function SaveFilterFields() {
    var left = fieldChanges.length, saved = true;
    if (left === 0) {
        return ShowMessage(enumNotificationType.info, 'Nothing was changed.', true, 5);
    }
    fieldChanges.splice(0).forEach(function (change) {
        fieldCall('SaveField', change, function (ok) {
            saved = saved && ok;
            if (--left === 0) {
                ShowMessage(saved ? enumNotificationType.success : enumNotificationType.error, saved ? 'Fields were saved.' : 'Fields were not saved!', true, 5);
            }
        });
    });
}

function gfMove(moduleId, fieldId, up) {
    fieldCall('MoveField', { moduleID: moduleId, fieldID: fieldId, up: up }, function (ok) {
        if (ok) { document.getElementById('btnReload').click(); }
        else { ShowMessage(enumNotificationType.error, 'The field was not moved!', true, 5); }
    });
}

function gfMoveUp(element, moduleId, fieldId) { gfMove(moduleId, fieldId, true); }

function gfMoveDown(element, moduleId, fieldId) { gfMove(moduleId, fieldId, false); }
