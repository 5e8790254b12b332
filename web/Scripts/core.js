// Shared script of the Core pages: the Ajax actions, the details dialog and the dependent selects.

function coreFetch(url, options) {
    options = options || {};
    options.credentials = 'same-origin';
    return fetch(url, options).then(function (response) { return response.text(); });
}

// Calls an action that answers the JSON of SerialiceResult, shows its message and reloads the
// page. With post, the anti-forgery token of the page is sent along.
function coreAction(url, question, post) {
    if (question && !confirm(question)) {
        return false;
    }
    var options = {};
    if (post) {
        var token = document.querySelector('input[name="__RequestVerificationToken"]');
        options.method = 'POST';
        options.headers = { 'Content-Type': 'application/x-www-form-urlencoded' };
        options.body = '__RequestVerificationToken=' + encodeURIComponent(token ? token.value : '');
    }
    coreFetch(url, options).then(function (text) {
        var result = null;
        try { result = JSON.parse(text); } catch (e) { }
        if (result && result.Message !== undefined) {
            alert(result.HasError ? 'Error: ' + result.Message : result.Message);
        }
        location.reload();
    });
    return false;
}

// Shows a partial view (details, associate) in the dialog of the page.
function coreShow(url) {
    coreFetch(url).then(function (html) {
        document.getElementById('modal').innerHTML = html +
            '<p><button type="button" onclick="document.getElementById(\'modal\').innerHTML = \'\'">Cerrar</button></p>';
    });
    return false;
}

// Replaces the select of that id with the one that the action answers; the new select reloads
// the next level (next) when the page has a select for it.
function coreReplace(id, url, next) {
    var select = document.getElementById(id);
    if (!select || select.tagName !== 'SELECT') {
        return;
    }
    url += '&recarga=' + (next && document.querySelector('select#' + next) ? '1' : '');
    coreFetch(url).then(function (html) {
        select.outerHTML = html;
    });
}

function LoadRegion(id) {
    coreReplace('IdRegion', '/Core/Region/LoadRegion?id=' + encodeURIComponent(id), 'IdProvince');
}

function LoadProvince(id) {
    coreReplace('IdProvince', '/Core/Province/LoadProvince?id=' + encodeURIComponent(id), 'IdDistrict');
}

function LoadDistrict(id) {
    coreReplace('IdDistrict', '/Core/District/LoadDistrict?id=' + encodeURIComponent(id));
}
