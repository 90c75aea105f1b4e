/*
 * Marks an instruction property as a parameter taken from a config comment: Name is the key looked
 * up in the parsed pairs, and a false IsOptional makes XmlParser.GetInstruction throw when that
 * key is absent.
 */
using System;

namespace Config.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class InstructionParamAttribute : Attribute
    {
        #region Properties

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private bool _isOptional;

        public bool IsOptional
        {
            get { return _isOptional; }
            set { _isOptional = value; }
        }

        #endregion Properties

        #region Constructors

        public InstructionParamAttribute()
        {
        }

        #endregion Constructors
    }
}
