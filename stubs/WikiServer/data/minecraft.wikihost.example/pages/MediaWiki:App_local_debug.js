/* minecraft wiki app script (debug) */
var wikiName = 'minecraft';
console.log('debug script of ' + wikiName);
