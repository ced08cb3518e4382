// Ajax(element, callback, args).load(url, async): GETs the url, puts the answer into element and calls
// callback(responseText, args).
function Ajax(element, callback, args) {
    this.element = element;
    this.callback = callback;
    this.args = args;
}

Ajax.prototype.load = function (url, async) {
    var ajax = this;
    var request = new XMLHttpRequest();
    request.onreadystatechange = function () {
        if (request.readyState != 4 || request.status != 200)
            return;
        if (ajax.element)
            ajax.element.innerHTML = request.responseText;
        if (ajax.callback)
            ajax.callback(request.responseText, ajax.args);
    };
    request.open("GET", url, async);
    request.send(null);
};
