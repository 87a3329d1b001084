// Stand-in for the Unity engine, which can't be had here: only the types and members that the mod
// uses, doing their plain work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Unity's Color indexer can also read channels 0 to 3; this stub can only set them.
        /// </summary>
        public float this[int _index]
        {
            set
            {
                switch (_index)
                {
                    case 0: r = value; break;
                    case 1: g = value; break;
                    case 2: b = value; break;
                    case 3: a = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Color index " + _index);
                }
            }
        }
    }

    public static class ColorUtility
    {
        /// <summary>
        /// '#' with 3, 4, 6 or 8 hex digits (RGB, RGBA, RRGGBB, RRGGBBAA), or a colour's name.
        /// Text that does not parse gives false and a zeroed colour.
        /// </summary>
        public static bool TryParseHtmlString(string _htmlString, out Color _color)
        {
            _color = default;
            if (string.IsNullOrEmpty(_htmlString))
            {
                return false;
            }

            if (!_htmlString.StartsWith("#"))
            {
                // This accepts any of System.Drawing's known colour names, more than the short
                // list of names Unity accepts.
                var named = System.Drawing.Color.FromName(_htmlString);
                if (!named.IsKnownColor)
                {
                    return false;
                }

                _color = new Color(named.R / 255f, named.G / 255f, named.B / 255f, named.A / 255f);
                return true;
            }

            var hex = _htmlString.Substring(1);
            if (!new[] { 3, 4, 6, 8 }.Contains(hex.Length) || !hex.All(Uri.IsHexDigit))
            {
                return false;
            }

            var width = hex.Length > 4 ? 2 : 1;
            var channels = new[] { 1f, 1f, 1f, 1f };
            for (var i = 0; i < hex.Length / width; i++)
            {
                var digits = hex.Substring(i * width, width);
                channels[i] = int.Parse(width == 1 ? digits + digits : digits, NumberStyles.HexNumber) / 255f;
            }

            _color = new Color(channels[0], channels[1], channels[2], channels[3]);
            return true;
        }

        /// <summary>
        /// Eight upper-case hex digits, RRGGBBAA, each channel clamped to 0..1.
        /// </summary>
        public static string ToHtmlStringRGBA(Color _color)
        {
            return string.Concat(new[] { _color.r, _color.g, _color.b, _color.a }
                .Select(_channel => ((int)Math.Round(Math.Clamp(_channel, 0f, 1f) * 255f)).ToString("X2")));
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum StackTraceLogType
    {
        None,
        ScriptOnly,
        Full
    }

    public static class Application
    {
        private static readonly Dictionary<LogType, StackTraceLogType> stackTraceLogTypes =
            new Dictionary<LogType, StackTraceLogType>();

        /// <summary>
        /// The choice is only stored here and never read; Unity applies it to the stack traces of
        /// later messages of that log type.
        /// </summary>
        public static void SetStackTraceLogType(LogType _logType, StackTraceLogType _stackTraceType)
        {
            stackTraceLogTypes[_logType] = _stackTraceType;
        }
    }
}
