/*
 * Checks by reflection that each concrete ByteArrayBase type in its assembly parses back what it
 * writes. For every type with a byte[] constructor, each other constructor is called with sample
 * arguments and the result is filled with sample values. That message is written, parsed and
 * written again, and the two byte arrays must match. Failures are collected, not thrown, so one
 * run lists them all, and a minimum count guards against testing too few.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using _calnoTo.ByteArrayBaseClass;
using Xunit;

namespace Tests
{
    public class ProtocolRoundTripTests
    {
        /// <summary>
        /// Returns a fixed sample for a type and recurses for arrays and for other class types. A
        /// type with no parameterless constructor throws at Activator.CreateInstance, which the
        /// test records as a failure.
        /// </summary>
        static object Sample(Type t)
        {
            if (t == typeof(string)) return "s";
            if (t == typeof(Guid)) return Guid.NewGuid();
            if (t == typeof(bool)) return true;
            if (t == typeof(IPAddress)) return IPAddress.Loopback;
            if (t == typeof(PhysicalAddress)) return PhysicalAddress.Parse("001122334455");
            if (t == typeof(DateTime)) return new DateTime(2020, 1, 2);
            if (t == typeof(byte[])) return new byte[] { 1, 2 };
            if (t == typeof(Version)) return new Version(1, 2, 3, 4);
            if (t.IsEnum) return Enum.GetValues(t).GetValue(0);
            if (t.IsArray) { Array a = Array.CreateInstance(t.GetElementType(), 1); a.SetValue(Sample(t.GetElementType()), 0); return a; }
            // Gives 3 in the target type, e.g. 3.0 for double or (byte)3; bool is matched earlier.
            if (t.IsPrimitive) return Convert.ChangeType(3, t);
            if (t == typeof(ManagedVariant.Variant)) return new ManagedVariant.Variant(5);
            return Fill(Activator.CreateInstance(t));
        }

        // Sets every public field and settable property.
        static object Fill(object o)
        {
            Type t = o.GetType();
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance)) f.SetValue(o, Sample(f.FieldType));
            foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)) p.SetValue(o, Sample(p.PropertyType));
            return o;
        }

        [Fact]
        public void EveryMessageReadsBackWhatItWrote()
        {
            var failures = new System.Collections.Generic.List<string>();
            int tested = 0;
            foreach (Type t in typeof(ByteArrayBase).Assembly.GetTypes().Where(t => typeof(ByteArrayBase).IsAssignableFrom(t) && !t.IsAbstract))
            {
                ConstructorInfo parse = t.GetConstructor(new[] { typeof(byte[]) });
                if (parse == null) continue;
                foreach (ConstructorInfo build in t.GetConstructors().Where(c => c != parse))
                {
                    try
                    {
                        // Fill runs after the constructor, so public setters overwrite what the
                        // constructor set, and those values must survive the trip too.
                        var msg = (ByteArrayBase)Fill(build.Invoke(build.GetParameters().Select(p => Sample(p.ParameterType)).ToArray()));
                        byte[] bytes = msg.ToByteArray();
                        // A message that writes null is skipped and not counted in tested.
                        if (bytes == null) continue;
                        var back = (ByteArrayBase)parse.Invoke(new object[] { bytes });
                        // Comparing re-written bytes rather than fields catches any field the
                        // parser drops or misreads, as long as the writer emits it.
                        Assert.Equal(bytes, back.ToByteArray());
                        tested++;
                    }
                    catch (Exception e)
                    {
                        // Invoke wraps constructor exceptions in TargetInvocationException, so the
                        // inner exception's type and first message line are reported.
                        failures.Add(t.Name + ": " + (e.InnerException ?? e).GetType().Name + " " + (e.InnerException ?? e).Message.Split('\n')[0]);
                    }
                }
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
            // The floor of 151 makes the test fail if a change leaves most types untested, e.g. by
            // removing their byte[] constructors.
            Assert.True(tested > 150, tested + " messages");
        }
    }
}
