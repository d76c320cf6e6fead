// Draws a page's charts (chart > canvas[data-chart-data], the chart's JSON in Base64) with Chart.js,
// once the scripts that chart-js-dependencies answers have loaded, in their order. A chart put in the
// page later, as a tab opened, opened again or refreshed, is drawn as it comes.
(function () {
    function load(url) {
        return new Promise(function (done) {
            var s = document.createElement("script");
            s.src = url;
            s.onload = s.onerror = done;
            document.head.appendChild(s);
        });
    }
    function draw() {
        Object.values(Chart.instances).forEach(function (c) { if (!c.canvas.isConnected) c.destroy(); });
        document.querySelectorAll("chart > canvas[data-chart-data]").forEach(function (canvas) {
            if (canvas.chart) return;
            var bytes = Uint8Array.from(atob(canvas.dataset.chartData), function (c) { return c.charCodeAt(0); });
            canvas.chart = new Chart(canvas, JSON.parse(new TextDecoder().decode(bytes)));
        });
    }
    fetch("/remote/?action=chart-js-dependencies")
        .then(function (r) { return r.json(); })
        .then(function (a) { return (a.data || []).reduce(function (p, url) { return p.then(function () { return load(url); }); }, Promise.resolve()); })
        .then(function () {
            draw();
            new MutationObserver(draw).observe(document.body, { childList: true, subtree: true });
        });
})();
