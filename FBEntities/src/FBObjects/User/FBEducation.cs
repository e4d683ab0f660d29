/*
 * Holds one education entry and fills it by reflection over its own public fields instead of
 * through FBParseUtilities. A field whose type implements IFBObject gets a fresh instance parsed
 * from the matching JSON object. A generic field whose first type argument implements IFBObject
 * gets one parsed item added per array element. Fields of any other type are skipped.
 */
namespace FBEntities.FBObjects.User {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Newtonsoft.Json.Linq;

    public class FBEducation : IFBObject {
        public List<FBObject> concentration;
        public FBObject school;
        public FBObject year;

        public FBEducation() {
            // Must exist before Parse runs, because Parse adds to the existing list through its
            // Add method rather than creating one.
            this.concentration = new List<FBObject>();
        }

        public void Parse(JObject o) {
            var fields = this.GetType().GetFields();

            foreach (FieldInfo field in fields) {
                // Keys absent from the JSON leave the field as it was.
                if (o[field.Name] == null) continue;

                var interfaces = field.FieldType.GetInterfaces();
                if (interfaces.Count(i => i.Equals(typeof(IFBObject))) > 0) {
                    var obj = (IFBObject)Activator.CreateInstance(field.FieldType);
                    var val = o[field.Name] as JObject;

                    obj.Parse(val);
                    field.SetValue(this, obj);
                }
                else {
                    if (field.FieldType.GetGenericArguments().Count() <= 0 || field.FieldType.GetGenericArguments()[0].GetInterfaces().Count(i => i.Equals(typeof(IFBObject))) <= 0)
                        continue;

                    Type type = field.FieldType.GetGenericArguments()[0];
                    var mi = field.FieldType.GetMethod("Add");
                    foreach (JObject val in o[field.Name] as JArray) {
                        var obj = (IFBObject)Activator.CreateInstance(type);
                        obj.Parse(val);
                        mi.Invoke(field.GetValue(this), new object[] { obj });
                    }
                }
            }
        }
    }
}
