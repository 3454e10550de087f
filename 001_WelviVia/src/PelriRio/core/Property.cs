/*
 * Abstract base for label items that draw themselves into a Graphics and keep a bitmap they can
 * build or rebuild.
 */
using PelriRio.draws;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PelriRio.core
{
    [Serializable]
    public abstract class Property : ICloneable
    {
        public abstract void DrawInLabel(Graphics g, BuildMode mode = BuildMode.PRINT, bool bScreen = true);
        public abstract bool BuildBitmap(bool useDisplay);
        public abstract void RebuildBitmap(bool useDisplay);

        /// <summary>
        /// Deep copy made by a BinaryFormatter round trip, so every derived type and every field it
        /// reaches must be serializable.
        /// </summary>
        object ICloneable.Clone()
        {
            MemoryStream stream = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, this);
            stream.Seek(0, SeekOrigin.Begin);
            object myResult = formatter.Deserialize(stream);
            stream.Close();
            return myResult;
        }
    }
}
