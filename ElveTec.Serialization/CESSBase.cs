/*
 * Gives a class Load and Save methods that pass the object itself to CESSCore as the target, and
 * remembers the last path read or written in FileName.
 */
using System;
using System.IO;

namespace ElveTec.Serialization
{
    [Serializable]
    public abstract class CESSBase
    {
        private string _FileName = String.Empty;
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }

        public virtual void Load(string FileName)
        {
            // A missing file is ignored silently, leaving fields and FileName as they were.
            if (File.Exists(FileName))
            {
                CESSCore.Deserialize(this, FileName);
                _FileName = FileName;
            }
        }

        public virtual void Save(string FileName)
        {
            // Only rooted paths get their missing directory created before writing.
            if (Path.IsPathRooted(FileName))
            {
                if (!Directory.Exists(Path.GetDirectoryName(FileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                }
            }

            CESSCore.Serialize(this, FileName);
            _FileName = FileName;
        }
    }
}
