// Changes applied on top of the v371 build of Chart.js and its plugins: none.
