// NumericBox: only number keys (a sign first, one decimal point) are taken, and the digits are grouped
// by three with the box's DigitSeparator attribute as the user types.
function NumericBox_Group(value, separator) {
    var sign = /^[-+]/.test(value) ? value.charAt(0) : "";
    var parts = value.substr(sign.length).split(separator).join("").split(".");
    var digits = parts[0];
    if (separator)
        for (var i = digits.length - 3; i > 0; i -= 3)
            digits = digits.substr(0, i) + separator + digits.substr(i);
    return sign + digits + (parts.length > 1 ? "." + parts[1] : "");
}

function AttachNumericBoxCheckEvent(id) {
    var box = document.getElementById(id);
    var separator = box.getAttribute("DigitSeparator") || "";
    box.addEventListener("keypress", function (e) {
        var key = e.which || e.keyCode;
        if (key < 32 || e.ctrlKey || e.metaKey)
            return;
        var chr = String.fromCharCode(key);
        var start = box.selectionStart;
        var ok = (chr >= "0" && chr <= "9")
            || ((chr == "-" || chr == "+") && start == 0 && !/^[-+]/.test(box.value))
            || (chr == "." && box.value.indexOf(".") < 0);
        if (!ok)
            e.preventDefault();
    });
    box.addEventListener("input", function () {
        var fromEnd = box.value.length - box.selectionEnd;
        box.value = NumericBox_Group(box.value, separator);
        var caret = Math.max(0, box.value.length - fromEnd);
        box.setSelectionRange(caret, caret);
    });
}
