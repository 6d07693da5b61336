// DwSyncUi — small helpers for the page (no libraries).
window.dwsync = {
    scrollToEnd(el) { if (el) el.scrollTop = el.scrollHeight; },
    openUrl(url) { window.open(url, '_blank', 'noopener'); }
};

(() => {
    const EDGE = 6;       // px from a header cell's right edge that starts a column drag
    const MIN_COL = 30;
    const MIN_BOX = 60;

    // The [data-vresize] box a grip resizes: a preceding sibling (or the last such box inside one),
    // else the same search one level up.
    function boxFor(grip) {
        for (let n = grip; n && n !== document.body; n = n.parentElement) {
            for (let s = n.previousElementSibling; s; s = s.previousElementSibling) {
                if (s.matches('[data-vresize]')) return s;
                const inner = s.querySelectorAll('[data-vresize]');
                if (inner.length) return inner[inner.length - 1];
            }
        }
        return null;
    }

    function drag(cursorClass, onMove, onEnd) {
        document.body.classList.add(cursorClass);
        const move = e => { e.preventDefault(); onMove(e); };
        const up = () => {
            document.removeEventListener('mousemove', move);
            document.removeEventListener('mouseup', up);
            document.body.classList.remove(cursorClass);
            if (onEnd) onEnd();
        };
        document.addEventListener('mousemove', move);
        document.addEventListener('mouseup', up);
    }

    // --- vertical resize grips ---
    document.addEventListener('mousedown', e => {
        const grip = e.button === 0 && e.target.closest?.('.vgrip');
        if (!grip) return;
        const box = boxFor(grip);
        if (!box) return;
        e.preventDefault();
        const y0 = e.clientY, h0 = box.getBoundingClientRect().height;
        grip.classList.add('dragging');
        drag('vresizing',
            m => { box.style.height = Math.max(MIN_BOX, Math.round(h0 + m.clientY - y0)) + 'px'; },
            () => grip.classList.remove('dragging'));
    });

    document.addEventListener('dblclick', e => {
        const grip = e.target.closest?.('.vgrip');
        const box = grip && boxFor(grip);
        if (box) box.style.removeProperty('height');
    });

    // --- column resizing of table[data-resize-key] ---
    const storeKey = t => 'dwsync.cols.' + t.dataset.resizeKey;
    const headCells = t => t.tHead ? Array.from(t.tHead.rows[0]?.cells ?? []) : [];
    const nearEdge = (th, x) => th.getBoundingClientRect().right - x <= EDGE;
    const applied = new WeakSet();

    function fix(table, widths) {
        const cells = headCells(table);
        cells.forEach((th, i) => { th.style.width = widths[i] + 'px'; });
        table.style.tableLayout = 'fixed';
        table.style.width = widths.reduce((a, b) => a + b, 0) + 'px';
    }

    function restore(table) {
        applied.add(table);
        try {
            const saved = JSON.parse(localStorage.getItem(storeKey(table)) || 'null');
            if (Array.isArray(saved) && saved.length === headCells(table).length) fix(table, saved);
        } catch { /* ignore broken entries */ }
    }

    document.addEventListener('mousemove', e => {
        if (document.body.classList.contains('colresizing')) return;
        const th = e.target.closest?.('table[data-resize-key] th');
        if (th) th.classList.toggle('colgrip-near', nearEdge(th, e.clientX));
    });

    document.addEventListener('mousedown', e => {
        const th = e.button === 0 && e.target.closest?.('table[data-resize-key] th');
        if (!th || !nearEdge(th, e.clientX)) return;
        const table = th.closest('table');
        const cells = headCells(table);
        const i = cells.indexOf(th);
        if (i < 0) return;
        e.preventDefault();
        e.stopPropagation();
        const widths = cells.map(c => Math.round(c.getBoundingClientRect().width));
        fix(table, widths);
        const x0 = e.clientX, w0 = widths[i];
        drag('colresizing',
            m => { widths[i] = Math.max(MIN_COL, Math.round(w0 + m.clientX - x0)); fix(table, widths); },
            () => { try { localStorage.setItem(storeKey(table), JSON.stringify(widths)); } catch { } });
    }, true);

    // Double-click on a column edge forgets the saved widths of that table.
    document.addEventListener('dblclick', e => {
        const th = e.target.closest?.('table[data-resize-key] th');
        if (!th || !nearEdge(th, e.clientX)) return;
        const table = th.closest('table');
        try { localStorage.removeItem(storeKey(table)); } catch { }
        headCells(table).forEach(c => c.style.removeProperty('width'));
        table.style.removeProperty('table-layout');
        table.style.removeProperty('width');
    });

    // Ctrl+A on the document table selects its rows (the page's onkeydown), not the page's text,
    // which the browser would then drag instead of a row. Inputs inside keep their own select-all.
    document.addEventListener('keydown', e => {
        if (e.ctrlKey && (e.key === 'a' || e.key === 'A') && e.target.matches?.('section.docs')) e.preventDefault();
    });

    let queued = false;
    function scan() {
        queued = false;
        document.querySelectorAll('table[data-resize-key]').forEach(t => { if (!applied.has(t)) restore(t); });
    }
    const start = () => {
        scan();
        new MutationObserver(() => { if (!queued) { queued = true; requestAnimationFrame(scan); } })
            .observe(document.body, { childList: true, subtree: true });
    };
    if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', start);
    else start();
})();
