/* terraria wiki app script */
var wikiName = 'terraria';
