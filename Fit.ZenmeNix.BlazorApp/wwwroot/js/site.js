// Browser-side helpers that the components call through IJSRuntime (observeElementSize and
// getElementSize are defined in App.razor).

// SortFilesView: photos are put in order by dragging a tile onto the left or right half of
// another. The view is told which photo is dragged through its [JSInvokable] SetDraggedPhoto.
window.sortPhotosDragHelper = {
    dotNetRef: null,

    setDotNetRef: function (dotNetRef) {
        window.sortPhotosDragHelper.dotNetRef = dotNetRef;
    },

    // Called by the tile's ondragstart attribute; the tile carries the photo id in data-photo-id.
    handleDragStart: function (event) {
        const photoId = event.currentTarget.dataset.photoId;
        event.dataTransfer.effectAllowed = 'move';
        event.dataTransfer.setData('text/plain', photoId);
        const dotNetRef = window.sortPhotosDragHelper.dotNetRef;
        if (dotNetRef) {
            dotNetRef.invokeMethodAsync('SetDraggedPhoto', photoId);
        }
        // The drop halves over the tiles take the pointer only during the drag (app.css); the
        // class is set after dragstart, as a page changed within it can cancel the drag.
        setTimeout(() => document.body.classList.add('photo-dragging'));
    }
};

['drop', 'dragend'].forEach(name =>
    document.addEventListener(name, () => document.body.classList.remove('photo-dragging'), true));

// CropFlexyImagePart: the crop frame is an <svg> nested in the picture's <svg>, in the picture's
// viewBox units. While the mouse is dragged the frame is moved and resized here, and read back
// when the drag ends; the server does not render during the drag.

let cropCursorPosition = null;

function readCropRect(id) {
    const element = document.getElementById(id);
    if (!element) {
        return null;
    }
    const value = name => parseFloat(element.getAttribute(name)) || 0;
    return { element, x: value('x'), y: value('y'), width: value('width'), height: value('height') };
}

// The area the frame must stay inside: the viewBox of the picture's <svg>.
function cropBounds(element) {
    const box = element.ownerSVGElement.viewBox.baseVal;
    return { width: box.width, height: box.height };
}

// Puts the frame, the hole of the dimming mask and the handles at the new place and size. The
// handles are laid out as CropFlexyImagePart lays them out: buttons and hit areas of the side
// length s (the button size), corner areas a sixth, edge areas four sixths of a side.
function writeCropRect(rect) {
    const element = rect.element;
    for (const target of [element, document.getElementById('crop-mask-rectangle')]) {
        if (target) {
            target.setAttribute('x', rect.x);
            target.setAttribute('y', rect.y);
            target.setAttribute('width', rect.width);
            target.setAttribute('height', rect.height);
        }
    }

    const w = rect.width, h = rect.height, aw = w / 6, ah = h / 6;
    const firstButton = element.querySelector('.action-button');
    const s = firstButton ? parseFloat(firstButton.getAttribute('width')) || 0 : 0;
    for (const button of element.querySelectorAll('.action-button')) {
        const c = button.classList;
        button.setAttribute('x', c.contains('right') ? w - s : c.contains('mid-horizontal') ? w / 2 - s / 2 : 0);
        button.setAttribute('y', c.contains('bottom') ? h - s : c.contains('mid-vertical') ? h / 2 - s / 2 : 0);
    }
    // A corner has two areas, a horizontal and a vertical strip; the bottom left one is written
    // vertical first, the others horizontal first.
    const seen = {};
    for (const area of element.querySelectorAll('.action-area')) {
        const c = area.classList;
        const key = area.getAttribute('class');
        const index = seen[key] = (seen[key] === undefined ? 0 : seen[key] + 1);
        const mid = c.contains('mid-horizontal') || c.contains('mid-vertical');
        const horizontal = c.contains('mid-horizontal')
            || (!mid && (key.includes('bottom left') ? index === 1 : index === 0));
        let x, y, width, height;
        if (horizontal) {
            width = mid ? aw * 4 : aw;
            height = s;
            x = mid ? w / 2 - aw * 2 : c.contains('right') ? w - aw : 0;
            y = c.contains('bottom') ? h - s : 0;
        } else {
            width = s;
            height = mid ? ah * 4 : ah;
            x = c.contains('right') ? w - s : 0;
            y = mid ? h / 2 - ah * 2 : c.contains('bottom') ? h - ah : 0;
        }
        area.setAttribute('x', x);
        area.setAttribute('y', y);
        area.setAttribute('width', width);
        area.setAttribute('height', height);
    }
}

// The frame in viewBox units, read into Fit.Base.Utils.BoundingRect when a drag ends.
window.getCropRectInfo = (id) => {
    const rect = readCropRect(id);
    if (!rect) {
        return null;
    }
    return { x: rect.x, y: rect.y, width: rect.width, height: rect.height, angle: 0 };
};

// The element's place and size on screen in CSS pixels, read into Fit.Base.Utils.BoundingRect.
window.getElementBoundingRect = (selector) => {
    const element = document.querySelector(selector);
    if (!element) {
        return null;
    }
    const r = element.getBoundingClientRect();
    return { x: r.x, y: r.y, width: r.width, height: r.height, angle: 0 };
};

// Where the pointer was pressed; the moves that follow come as differences from the last one.
window.setInitialCursorPosition = (x, y) => {
    cropCursorPosition = { x, y };
};

// Moves the frame by dx, dy (viewBox units), keeping it inside the picture.
window.moveCropRect = (id, dx, dy) => {
    const rect = readCropRect(id);
    if (!rect) {
        return;
    }
    const bounds = cropBounds(rect.element);
    rect.x = Math.min(Math.max(rect.x + dx, 0), Math.max(bounds.width - rect.width, 0));
    rect.y = Math.min(Math.max(rect.y + dy, 0), Math.max(bounds.height - rect.height, 0));
    writeCropRect(rect);
};

// Resizes the frame by dx, dy (viewBox units) from the handle dragged: left / top say which edges
// move (else the right / bottom ones). An edge handle drags one axis (lockY: top or bottom edge,
// lockX: left or right edge) and the other axis follows about the frame's centre. The frame keeps
// its proportions, which are the picture item's (FlexyImage.SetCropValues reads its width alone),
// and stays inside the picture and at least three handles wide.
window.resizeCropRect = (id, dx, dy, left, top, lockY, lockX) => {
    const rect = readCropRect(id);
    if (!rect || rect.width <= 0 || rect.height <= 0) {
        return;
    }
    const bounds = cropBounds(rect.element);
    const ratio = rect.width / rect.height;
    const right = rect.x + rect.width, bottom = rect.y + rect.height;
    const centerX = rect.x + rect.width / 2, centerY = rect.y + rect.height / 2;

    const byX = rect.width + (left ? -dx : dx);
    const byY = (rect.height + (top ? -dy : dy)) * ratio;
    let width = lockY ? byY : lockX ? byX
        : (Math.abs(byX - rect.width) >= Math.abs(byY - rect.width) ? byX : byY);

    const maxWidth = lockY ? 2 * Math.min(centerX, bounds.width - centerX) : left ? right : bounds.width - rect.x;
    const maxHeight = lockX ? 2 * Math.min(centerY, bounds.height - centerY) : top ? bottom : bounds.height - rect.y;
    const button = rect.element.querySelector('.action-button');
    const minWidth = Math.max(3 * (button ? parseFloat(button.getAttribute('width')) || 0 : 0), 1);
    width = Math.min(Math.max(width, minWidth), maxWidth, maxHeight * ratio);
    const height = width / ratio;

    rect.x = lockY ? centerX - width / 2 : left ? right - width : rect.x;
    rect.y = lockX ? centerY - height / 2 : top ? bottom - height : rect.y;
    rect.width = width;
    rect.height = height;
    writeCropRect(rect);
};

// EditApplicableObjects: an object dragged out of the list (a background, clipart, frame, page
// layout) is shown by a copy of its picture that follows the pointer until the button is let go.
// Let go over an element having one of the classes in the object's data-allowed-drop-types, or
// over the work area of EditCompositionProductView, that element gets a bubbling
// "applicableobjectdrop" event whose detail holds the dragged element's id and the pointer
// position. A page item of EditCompositionProductView is dragged the same way, by its drawing on
// the page (its box on the page is then no target).

let svgDrag = null;

window.pickUpSvgElement = (id, x, y) => {
    window.cleanupDrag();
    const source = document.getElementById(id);
    if (!source) {
        return;
    }
    const box = source.getBoundingClientRect();
    let ghost = source.cloneNode(true);
    ghost.removeAttribute('id');
    // A page item drawn inside its page's <svg> is shown in an <svg> of its own whose view is the
    // part of the page that the item takes on screen.
    if (source.ownerSVGElement) {
        const toPage = source.ownerSVGElement.getScreenCTM().inverse();
        const a = new DOMPoint(box.left, box.top).matrixTransform(toPage);
        const b = new DOMPoint(box.right, box.bottom).matrixTransform(toPage);
        const svg = document.createElementNS('http://www.w3.org/2000/svg', 'svg');
        svg.setAttribute('viewBox', [a.x, a.y, b.x - a.x, b.y - a.y].join(' '));
        svg.appendChild(ghost);
        ghost = svg;
    }
    ghost.classList.add('svg-drag-ghost');
    ghost.style.left = box.left + 'px';
    ghost.style.top = box.top + 'px';
    ghost.style.width = box.width + 'px';
    ghost.style.height = box.height + 'px';
    document.body.appendChild(ghost);

    const offsetX = x - box.left, offsetY = y - box.top;
    const dropSelector = (source.dataset.allowedDropTypes || '').split(' ')
        .filter(name => name).concat('working-area-drop-area').map(name => '.' + name).join(',');

    const move = e => {
        ghost.style.left = (e.clientX - offsetX) + 'px';
        ghost.style.top = (e.clientY - offsetY) + 'px';
    };
    const up = e => {
        window.cleanupDrag();
        const target = document.elementsFromPoint(e.clientX, e.clientY).map(under => under.closest(dropSelector))
            .find(under => under && under.dataset.flexyId !== source.getAttribute('flexy-item-id'));
        if (target) {
            target.dispatchEvent(new CustomEvent('applicableobjectdrop', {
                bubbles: true,
                detail: { sourceId: id, clientX: e.clientX, clientY: e.clientY }
            }));
        }
    };
    document.addEventListener('mousemove', move);
    document.addEventListener('mouseup', up);
    svgDrag = { ghost, move, up };
};

// Ends a drag left over from pickUpSvgElement, if any.
window.cleanupDrag = () => {
    if (!svgDrag) {
        return;
    }
    document.removeEventListener('mousemove', svgDrag.move);
    document.removeEventListener('mouseup', svgDrag.up);
    svgDrag.ghost.remove();
    svgDrag = null;
};

// EditCompositionProductView: the "applicableobjectdrop" of a page reaches the view with the id of
// the element dragged, the data-flexy-id of the element it was let go over (the page's <svg>, or
// the box of a photo on it) and the pointer position from 0 to 1 across that element, in the
// page's own units; that of the work area with the element dragged alone.
Blazor.registerCustomEventType('applicableobjectdrop', {
    createEventArgs: e => {
        const target = e.target, svg = target.ownerSVGElement || target;
        if (!(svg instanceof SVGSVGElement)) {
            return { sourceId: e.detail.sourceId };
        }
        const point = new DOMPoint(e.detail.clientX, e.detail.clientY).matrixTransform(svg.getScreenCTM().inverse());
        const box = target === svg ? svg.viewBox.baseVal : target.getBBox();
        return { sourceId: e.detail.sourceId, targetId: target.dataset.flexyId, normX: (point.x - box.x) / box.width, normY: (point.y - box.y) / box.height };
    }
});
