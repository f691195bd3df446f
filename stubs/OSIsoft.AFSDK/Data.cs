// Stand-in for the PI AF SDK (OSIsoft.AF.Data): writing current values and event-frame annotations.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;

namespace OSIsoft.AF.Data
{
    public enum AFUpdateOption { Replace, Insert, NoReplace, ReplaceOnly, InsertNoCompression, Remove }

    public enum AFBufferOption { DoNotBuffer, BufferIfPossible, Buffer }

    public class AFData
    {
        private readonly AFAttribute attribute;

        internal AFData(AFAttribute attribute) { this.attribute = attribute; }

        /// <summary>
        /// Both options are ignored in this stub and the value is always written to the attribute,
        /// while the SDK honors them, for instance removing the value on AFUpdateOption.Remove.
        /// </summary>
        public void UpdateValue(AFValue value, AFUpdateOption option, AFBufferOption bufferOption) => attribute.SetValue(value);
    }

    public static class AFListData
    {
        /// <summary>Writes each value to its attribute; failures are returned, not thrown (null when none).</summary>
        public static AFErrors<AFValue> UpdateValues(IList<AFValue> values, AFUpdateOption option, AFBufferOption bufferOption)
        {
            var errors = new AFErrors<AFValue>();
            foreach (var value in values)
            {
                try
                {
                    if (value.Attribute == null) throw new ArgumentException("The value has no attribute.");
                    value.Attribute.SetValue(value);
                }
                catch (Exception ex)
                {
                    if (!errors.Errors.ContainsKey(value)) errors.Errors.Add(value, ex);
                }
            }
            return errors.HasErrors ? errors : null;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AFAnnotation
    {
        private readonly AFObject owner;

        public AFAnnotation(AFObject owner) { this.owner = owner; }

        [JsonProperty] public object Value { get; set; }
        [JsonProperty] public string Creator { get; set; }
        [JsonProperty] public DateTime CreationDate { get; private set; }

        public void Save()
        {
            if (!(owner is AFEventFrame ef)) throw new InvalidOperationException("Annotations are kept on event frames.");
            lock (AFStore.Sync)
            {
                if (ef.Annotations.Contains(this)) return;
                CreationDate = DateTime.Now;
                ef.Annotations.Add(this);
            }
        }

        public static void Save(IList<AFAnnotation> annotations)
        {
            foreach (var a in annotations) a.Save();
        }
    }
}
