#!/usr/bin/env python3
"""Rewrites 002_App/NotInBuild.props: the files of 002_App/src that don't compile yet with the rest.
Starts from every file in the build, then leaves out each file that the compiler reports an error in,
and builds again until the build is clean. Usage: python3 .ci/not-in-build.py [--keep FILE-OF-PATHS]
(--keep: paths, relative to 002_App/, that stay out whatever happens, e.g. copies left out by choice)."""
import os, re, subprocess, sys

top = subprocess.run(['git', 'rev-parse', '--show-toplevel'], capture_output=True, text=True).stdout.strip()
app = os.path.join(top, '002_App')
props = os.path.join(app, 'NotInBuild.props')
keep = set()
if '--keep' in sys.argv:
    keep = {l.split('\t')[0].strip() for l in open(sys.argv[sys.argv.index('--keep') + 1]) if l.strip()}
out = set(keep)
err = re.compile(r'^(.*?)\(\d+,\d+\): error (CS\d+)')
# A '#line N "file"' directive makes the compiler name another path: map it back to the real file.
lines = {}
for d, _, fs in os.walk(os.path.join(app, 'src')):
    for f in fs:
        if f.endswith('.cs'):
            real = os.path.join(d, f)
            for name in re.findall(r'^#line \d+ "([^"]+)"', open(real, encoding='utf-8', errors='replace').read(), re.M):
                lines[os.path.normpath(os.path.join(d, name))] = real

def write(paths):
    with open(props, 'w') as f:
        f.write('<!-- Files of src/ not yet in the build (README: "Not yet in the build"). -->\n<Project>\n  <ItemGroup>\n')
        for p in sorted(paths):
            f.write('    <Compile Remove="%s" />\n' % p)
        f.write('  </ItemGroup>\n</Project>\n')

while True:
    write(out)
    r = subprocess.run(['dotnet', 'build', os.path.join(app, 'App.csproj'), '-v', 'q', '-clp:NoSummary', '-nologo',
                        '-p:BaseIntermediateOutputPath=/tmp/nib/obj/', '-p:OutputPath=/tmp/nib/bin/'],
                       capture_output=True, text=True)
    bad = set()
    for line in r.stdout.splitlines():
        m = err.match(line.strip())
        if m:
            path = os.path.relpath(lines.get(os.path.normpath(m.group(1)), m.group(1)), app)
            if path.startswith('src/'):
                bad.add(path)
            else:
                print('error outside src:', line.strip()); sys.exit(1)
    print('%d out, %d newly failing' % (len(out), len(bad - out)), flush=True)
    if not bad - out:
        if r.returncode != 0:
            print(r.stdout[-3000:]); sys.exit(1)
        break
    out |= bad
total = sum(1 for d, _, fs in os.walk(os.path.join(app, 'src')) for f in fs if f.endswith('.cs'))
print('in the build: %d of %d files' % (total - len(out), total))
