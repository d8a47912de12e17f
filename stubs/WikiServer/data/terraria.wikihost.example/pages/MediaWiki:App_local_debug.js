/* terraria wiki app script (debug) */
var wikiName = 'terraria';
console.log('debug script of ' + wikiName);
