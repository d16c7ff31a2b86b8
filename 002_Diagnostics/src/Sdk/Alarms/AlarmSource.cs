using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Diagnostics.Sdk.Alarms
{
    /// <summary>
    /// Identifies where an alarm was raised: a kind of source, its index and the source it belongs to.
    /// </summary>
    /// <remarks>
    /// Sources are compared by value, so a source built afresh equals an earlier one with the same
    /// type, index and parent. The text form is "Type:Index", parents first and separated by '/',
    /// for example "ChassisDetails:0/GraphicsCard:1".
    /// </remarks>
    [DataContract]
    public sealed class AlarmSource : IEquatable<AlarmSource>
    {
        #region Constructors

        public AlarmSource(AlarmSourceType sourceType)
            : this(sourceType, 0)
        {
        }

        public AlarmSource(AlarmSourceType sourceType, int index)
            : this(sourceType, index, null)
        {
        }

        public AlarmSource(AlarmSourceType sourceType, int index, AlarmSource parent)
        {
            SourceType = sourceType;
            Index = index;
            Parent = parent;
        }

        #endregion

        #region Properties

        [DataMember]
        public AlarmSourceType SourceType { get; private set; }

        [DataMember]
        public int Index { get; private set; }

        [DataMember]
        public AlarmSource Parent { get; private set; }

        #endregion

        #region Text

        /// <summary>
        /// Reads the text that <see cref="ToString"/> writes. An index may be left out, meaning 0.
        /// </summary>
        /// <exception cref="FormatException">The text names no source.</exception>
        public static AlarmSource Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new FormatException("An alarm source text is empty.");
            }

            AlarmSource source = null;
            foreach (var part in text.Split('/'))
            {
                var pieces = part.Split(':');
                AlarmSourceType sourceType;
                int index = 0;
                if (pieces.Length > 2
                    || !Enum.TryParse(pieces[0].Trim(), true, out sourceType)
                    || !Enum.IsDefined(typeof(AlarmSourceType), sourceType)
                    || (pieces.Length == 2 && !int.TryParse(pieces[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index)))
                {
                    throw new FormatException($"'{text}' is not an alarm source.");
                }

                source = new AlarmSource(sourceType, index, source);
            }

            return source;
        }

        public override string ToString()
        {
            var own = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", SourceType, Index);
            return Parent == null ? own : Parent + "/" + own;
        }

        #endregion

        #region Equality

        public bool Equals(AlarmSource other)
        {
            return other != null && SourceType == other.SourceType && Index == other.Index && Equals(Parent, other.Parent);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AlarmSource);
        }

        public override int GetHashCode()
        {
            return (((int) SourceType * 397) ^ Index) * 397 ^ (Parent?.GetHashCode() ?? 0);
        }

        #endregion
    }
}
