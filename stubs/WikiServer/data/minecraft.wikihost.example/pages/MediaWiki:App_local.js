/* minecraft wiki app script */
var wikiName = 'minecraft';
