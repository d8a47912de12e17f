/* Shared wiki app script: reports to the app through prompt(). */
function scrollAnchor(anchor) {
  var target = document.getElementById(anchor);
  if (target) prompt('scroll', Math.round(target.getBoundingClientRect().top + window.pageYOffset));
}
document.addEventListener('click', function (event) {
  var table = event.target.closest('table');
  if (table && !event.target.closest('a')) prompt('table', table.outerHTML);
});
