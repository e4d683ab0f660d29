/*
 * A byte-array image cache keyed by URI string, with a file limit and a dictionary of wrapped
 * entries. MemoryStreamWrapper holds one image's bytes and records when they were last read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace XFControls.Utils {
  public class XFImageCache: IDisposable {
    /// <summary>
    /// Upper bound on cached entries.
    /// </summary>
    int _maxFiles = 50;
    Dictionary<string, MemoryStreamWrapper> _memoryStreams= new Dictionary<string,MemoryStreamWrapper>();

    public void Add(byte[] imageFile, string Uri ) { 
    
    }

    public byte[] this[string Uri] {
      get { 
        return null;
      }
    }


    #region IDisposable Members

    public void Dispose() {
      
    }

    #endregion
  }


  /// <summary>
  /// Holds one image's bytes together with the time they were last read.
  /// </summary>
  public class MemoryStreamWrapper { 
    byte[] _stream;
    public byte[] Stream {
      get {
        // Every read of Stream stamps LastUsed with the current local time, so LastUsed tracks the
        // latest read, not construction; before any read it is default(DateTime).
        LastUsed = DateTime.Now;
        return _stream;
      }
    }
    DateTime dt;
    public DateTime LastUsed {
      get { return dt; }
      private set { dt = value; }
    }

    public MemoryStreamWrapper( byte[] stream ) {
      _stream = stream;
    }
  
  }


}
