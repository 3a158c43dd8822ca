// Build step of the Projektanker.Icons.Avalonia stand-in: turns FontAwesome's icon-families.json into
// a "name styles codepoint" table (one icon or alias per line) that FontAwesomeIconProvider embeds.
const fs = require('fs');
const [src, dest] = process.argv.slice(2);
const icons = JSON.parse(fs.readFileSync(src, 'utf8'));
const lines = [];
for (const [name, icon] of Object.entries(icons)) {
  const styles = [...new Set((icon.familyStylesByLicense?.free ?? [])
    .filter(s => s.family === 'classic').map(s => s.style))];
  if (!styles.length || !icon.unicode) continue;
  for (const n of [name, ...(icon.aliases?.names ?? [])])
    lines.push(`${n} ${styles.join(',')} ${icon.unicode}`);
}
fs.writeFileSync(dest, lines.join('\n') + '\n');
