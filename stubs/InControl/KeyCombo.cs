// Stand-in for InControl's KeyCombo: keys that must all be held (includes) and keys that must not be (excludes).
using System;
using System.Linq;

namespace InControl
{
    public struct KeyCombo : IEquatable<KeyCombo>
    {
        private Key[] includes;
        private Key[] excludes;

        public KeyCombo(params Key[] keys)
        {
            includes = keys.Distinct().ToArray();
            excludes = null;
        }

        public int IncludeCount => includes?.Length ?? 0;

        public int ExcludeCount => excludes?.Length ?? 0;

        public Key GetInclude(int index) => includes[index];

        public Key GetExclude(int index) => excludes[index];

        /// <summary>A copy that also requires key to be up.</summary>
        public KeyCombo AndNot(Key key)
        {
            KeyCombo combo = this;
            if (!(excludes ?? Array.Empty<Key>()).Contains(key))
            {
                combo.excludes = (excludes ?? Array.Empty<Key>()).Append(key).ToArray();
            }
            return combo;
        }

        public bool IsPressed
        {
            get
            {
                if (IncludeCount == 0)
                {
                    return false;
                }
                foreach (Key key in includes)
                {
                    if (!InputManager.IsKeyHeld(key))
                    {
                        return false;
                    }
                }
                return !(excludes ?? Array.Empty<Key>()).Any(InputManager.IsKeyHeld);
            }
        }

        /// <summary>The included keys' names joined by "+", e.g. "Shift+R".</summary>
        public override string ToString() => string.Join("+", (includes ?? Array.Empty<Key>()).Select(DisplayName.Of));

        /// <summary>Includes and excludes by enum name: "Shift,R" or "R!Shift".</summary>
        internal string Save()
        {
            string text = string.Join(",", includes ?? Array.Empty<Key>());
            return ExcludeCount == 0 ? text : text + "!" + string.Join(",", excludes);
        }

        internal static bool TryLoad(string text, out KeyCombo combo)
        {
            combo = default;
            string[] parts = text.Split('!');
            if (!TryParseKeys(parts[0], out Key[] keys) || keys.Length == 0)
            {
                return false;
            }
            combo = new KeyCombo(keys);
            if (parts.Length > 1 && TryParseKeys(parts[1], out Key[] notKeys))
            {
                foreach (Key key in notKeys)
                {
                    combo = combo.AndNot(key);
                }
            }
            return true;
        }

        private static bool TryParseKeys(string text, out Key[] keys)
        {
            string[] names = text.Split(',', StringSplitOptions.RemoveEmptyEntries);
            keys = new Key[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                if (!Enum.TryParse(names[i], out keys[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool SameKeys(Key[] a, Key[] b)
        {
            a = a ?? Array.Empty<Key>();
            b = b ?? Array.Empty<Key>();
            return a.Length == b.Length && a.All(b.Contains);
        }

        public bool Equals(KeyCombo other) => SameKeys(includes, other.includes) && SameKeys(excludes, other.excludes);

        public override bool Equals(object obj) => obj is KeyCombo other && Equals(other);

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (Key key in includes ?? Array.Empty<Key>())
            {
                hash ^= 1 << ((int)key % 31);
            }
            return hash;
        }

        public static bool operator ==(KeyCombo a, KeyCombo b) => a.Equals(b);

        public static bool operator !=(KeyCombo a, KeyCombo b) => !a.Equals(b);
    }
}
