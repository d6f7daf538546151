// Stand-in for the Android platform (Mono.Android): Java.Lang, Java.Util, Java.IO types the app uses.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// This is always IntPtr.Zero, unlike Mono.Android, where it is the object's JNI reference.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        internal object Value;
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
        public override string ToString() => Value != null ? Value.ToString() : base.ToString();
        public static implicit operator Object(int v) => new Object { Value = v };
        public static implicit operator Object(string v) => v == null ? null : new String(v);
        public static implicit operator Object(Android.Graphics.Color c) => new Object { Value = c };
    }

    public interface IRunnable { void Run(); }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() { action?.Invoke(); }
    }

    public interface ICharSequence : IEnumerable<char>
    {
        int Length();
        char CharAt(int index);
    }

    public class String : Object, ICharSequence
    {
        readonly string s;
        public String(string s) { this.s = s ?? ""; Value = this.s; }
        public int Length() => s.Length;
        public char CharAt(int index) => s[index];
        public IEnumerator<char> GetEnumerator() => s.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => s.GetEnumerator();
        public override string ToString() => s;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class Error : Throwable { }
    public class OutOfMemoryError : Error { }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo ci;
        Locale(System.Globalization.CultureInfo ci) { this.ci = ci; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
        public string Language => string.IsNullOrEmpty(ci.Name) ? "en" : ci.TwoLetterISOLanguageName;
        public string Country
        {
            get
            {
                int i = ci.Name.IndexOf('-');
                return i < 0 ? "" : ci.Name.Substring(i + 1);
            }
        }
        public string ToLanguageTag() => string.IsNullOrEmpty(ci.Name) ? "en" : ci.Name;
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }

    public class UUID : Java.Lang.Object
    {
        readonly Guid g;
        public UUID(Guid g) { this.g = g; }
        /// <summary>
        /// A malformed string throws .NET's FormatException here, where Java's UUID.fromString
        /// throws IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string s) => new UUID(Guid.Parse(s));
        public override string ToString() => g.ToString();
        public override bool Equals(object obj) => obj is UUID u && u.g == g;
        public override int GetHashCode() => g.GetHashCode();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.AbsolutePath, name)) { }
        public File(string dir, string name) : this(System.IO.Path.Combine(dir, name)) { }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(AbsolutePath);
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        /// <summary>
        /// The file's permissions are left unchanged and the result only reports whether the path
        /// exists, whereas Java changes the permission and returns whether that worked.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly) => Exists();
        public bool SetReadable(bool readable) => Exists();
        public override string ToString() => AbsolutePath;
    }

    public class FileOutputStream : Java.Lang.Object
    {
        internal readonly System.IO.Stream Stream;
        public FileOutputStream(string path) { Stream = System.IO.File.Create(path); }
        public FileOutputStream(File file) : this(file.AbsolutePath) { }
        public FileOutputStream(FileDescriptor fd) { Stream = fd.Stream; }
        public void Write(byte[] b) => Stream.Write(b, 0, b.Length);
        public void Write(byte[] b, int off, int len) => Stream.Write(b, off, len);
        /// <summary>
        /// This only flushes, so the underlying stream stays open, whereas Java's close releases
        /// the file.
        /// </summary>
        public void Close() => Stream.Flush();
        protected override void Dispose(bool disposing) { Stream.Flush(); }
    }

    public class FileDescriptor : Java.Lang.Object
    {
        internal System.IO.Stream Stream;
        public FileDescriptor(System.IO.Stream stream) { Stream = stream; }
    }
}
