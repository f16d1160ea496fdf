#!/usr/bin/env bash
# Makes the Resource class (com.synelix.dorrabex.Resource) with Debian's aapt, as Xamarin does:
# file names are lower-cased for aapt and their casing is given back to the names in Resource.
# usage: Resource.sh <out dir> <framework-res.apk>
set -e
out=$1; fw=$2
rm -rf "$out/res" && mkdir -p "$out/res"
: > "$out/casemap.txt"
(cd Resources && find . -type f) | while read -r f; do
  d=$(dirname "$f"); b=$(basename "$f"); lb=$(echo "$b" | tr 'A-Z' 'a-z')
  mkdir -p "$out/res/$d" && cp "Resources/$f" "$out/res/$d/$lb"
  if [ "$b" != "$lb" ]; then echo "${lb%%.*} ${b%%.*}" >> "$out/casemap.txt"; fi
done
aapt package -f -M Properties/AndroidManifest.xml -S "$out/res" -I "$fw" -J "$out" --output-text-symbols "$out"
awk 'FNR == NR { c[$1] = $2; next }
BEGIN { n["attr"] = "Attribute"; n["dimen"] = "Dimension"; n["bool"] = "Boolean"
        print "namespace com.synelix.dorrabex\n{\n    public partial class Resource\n    {" }
$1 == "int" {
    if ($2 != t) { if (t != "") print "        }"; t = $2
        k = (t in n) ? n[t] : toupper(substr(t, 1, 1)) substr(t, 2)
        print "        public partial class " k "\n        {" }
    print "            public const int " (($3 in c) ? c[$3] : $3) " = " $4 ";" }
END { if (t != "") print "        }"; print "    }\n}" }' "$out/casemap.txt" "$out/R.txt" > "$out/Resource.designer.cs"
