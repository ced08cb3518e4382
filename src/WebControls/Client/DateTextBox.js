// DateTextBox: typing into the ____/__/__ mask, a check of the date when the box is left, and the calendar
// (the page at the box's calendarFormUrl attribute) shown next to the box.
var DateTextBox_Mask = "____/__/__";

function DateTextBox_OnFocus(box, showCalendar) {
    if (box.readOnly)
        return;
    if (box.value == "")
        box.value = DateTextBox_Mask;
    if (showCalendar)
        DateTextBox_ShowCalendar(box, "bottom");
    else {
        var slot = box.value.indexOf("_");
        if (slot >= 0)
            box.setSelectionRange(slot, slot);
    }
}

// A digit fills the slot at the caret, Backspace and Delete empty the slot before or after it; the
// slashes stay where they are. Tab, Home, End and the arrows keep their own work.
function DateTextBox_KeyPressed(box, e) {
    var key = e.which || e.keyCode;
    if (key == 9 || (key >= 35 && key <= 40) || e.ctrlKey || e.altKey || e.metaKey)
        return true;
    if (box.readOnly)
        return false;
    if (box.value.length != DateTextBox_Mask.length)
        box.value = DateTextBox_Mask;
    var value = box.value.split(""), at = box.selectionStart;
    var digit = key >= 96 && key <= 105 ? key - 96 : (key >= 48 && key <= 57 && !e.shiftKey ? key - 48 : -1);
    if (key == 8) {
        at--;
        if (value[at] == "/")
            at--;
        if (at < 0)
            return false;
        value[at] = "_";
    }
    else if (key == 46) {
        var slot = value[at] == "/" ? at + 1 : at;
        if (slot >= value.length)
            return false;
        value[slot] = "_";
    }
    else if (digit >= 0) {
        if (value[at] == "/")
            at++;
        if (at >= value.length)
            return false;
        value[at++] = String(digit);
        if (value[at] == "/")
            at++;
    }
    else
        return false;
    box.value = value.join("");
    box.setSelectionRange(at, at);
    return false;
}

// A filled box must hold yyyy/mm/dd with a month of 1 to 12 and a day of 1 to 31; else it takes the
// "invalid" class.
function DateTextBox_Validate(box, e) {
    var parts = /^(\d{4})\/(\d{2})\/(\d{2})$/.exec(box.value);
    var valid = box.value == "" || box.value == DateTextBox_Mask
        || (parts != null && +parts[2] >= 1 && +parts[2] <= 12 && +parts[3] >= 1 && +parts[3] <= 31);
    box.className = box.className.replace(/ ?invalid/g, "") + (valid ? "" : " invalid");
    return valid;
}

// The calendar page reads its box from window.DateTextBox_Target and closes itself through
// DateTextBox_HideCalendar.
function DateTextBox_ShowCalendar(box, position) {
    var frame = document.getElementById("DateTextBox_Calendar");
    if (frame == null) {
        frame = document.createElement("iframe");
        frame.id = "DateTextBox_Calendar";
        frame.style.cssText = "position:absolute;z-index:1000;width:230px;height:210px;border:1px solid #999;background:#fff";
        document.body.appendChild(frame);
    }
    window.DateTextBox_Target = box;
    var place = box.getBoundingClientRect();
    frame.style.left = (place.left + window.pageXOffset) + "px";
    frame.style.top = (position == "top" ? place.top + window.pageYOffset - 212 : place.bottom + window.pageYOffset) + "px";
    frame.style.display = "block";
    frame.src = box.getAttribute("calendarFormUrl");
}

function DateTextBox_HideCalendar() {
    var frame = document.getElementById("DateTextBox_Calendar");
    if (frame != null)
        frame.style.display = "none";
}
