// Site messages: ShowMessage(enumNotificationType.x, text, autoHide, seconds) shows a message at the top of the page.
var enumNotificationType = { success: 'success', info: 'info', warning: 'warning', error: 'danger' };

function ShowMessage(type, text, autoHide, seconds) {
    var show = function () {
        var box = document.createElement('div');
        box.className = 'alert alert-' + type;
        box.setAttribute('role', 'alert');
        box.textContent = text;
        document.body.insertBefore(box, document.body.firstChild);
        if (autoHide) {
            setTimeout(function () { box.parentNode.removeChild(box); }, (seconds || 5) * 1000);
        }
    };
    if (document.body) { show(); } else { document.addEventListener('DOMContentLoaded', show); }
}
