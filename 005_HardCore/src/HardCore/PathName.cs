/*
 * Represents slash-normalised path strings as three kinds, Dir, File and Pattern, where a Pattern
 * may hold '*' or '?' in its last segment, so the type tells what a path names. Every constructor
 * first runs the base constructor, which turns backslashes into DirectorySeparatorChar, strips
 * trailing separators and folds "." and ".." segments. The derived constructors then enforce the
 * wildcard rules and throw PathName.Exception.InvalidPathName. The name-editing helpers in the
 * base class split a path into Parent and Name, build the new piece through the virtual
 * NewObjectOfType, and rejoin the two with the Dir + operators, so the result keeps the caller's
 * derived type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace HardCore
{
    // Base abstract class for directory and file names to differenciate between pathes that are directories and files.
    public abstract class PathName
    {
        #region Statics

        /// <summary>
        /// Every split, join and search in this class uses this character. Input backslashes are
        /// converted to it, so stored paths contain only this separator.
        /// </summary>
        public static char DirectorySeparatorChar = '/';

        #endregion

        // this is stored so it is accessable to the child classes specific pathnames
        protected string pathname;

        // Creates an instance of the derived type with the given pathname.
        // used to support derived object in shared base class methods
        //  that need to return the derived type.
        // e.g. File.Clone() returns a File type, even though it is defined
        //  in the PathName base class because File is derived from PathName.
        public abstract PathName NewObjectOfType(string pathname);

        public abstract Dir Directory { get; }

        /// <summary>
        /// Each derived type chooses the kind of the slice it returns. Dir always returns a Dir,
        /// while File and Pattern return a Dir when the slice ends at or before the last separator.
        /// </summary>
        public abstract PathName Substring(int startIndex, int length);

        public abstract PathName Replace(PathName oldValue, PathName newValue);

        /// <summary>
        /// The derived types pair this with Equals so that equal paths hash equally: Dir compares
        /// ordinally with case, while File and Pattern ignore case.
        /// </summary>
        public abstract override int GetHashCode();

        public abstract override bool Equals(object obj);

        /// <summary>
        /// Example: "a\b\..\c\" becomes "a/b/../c", and CleanPath then turns it into "a/c". A path
        /// made only of separators becomes empty, and a null argument throws NullReferenceException
        /// from Replace.
        /// </summary>
        public PathName(string pathname)
        {
            this.pathname = CleanPath(pathname.Replace('\\', DirectorySeparatorChar).TrimEnd("/\\".ToCharArray()));
        }

        /// <summary>
        /// Copies the string that is already normalised, without cleaning it again and without any
        /// derived wildcard check.
        /// </summary>
        public PathName(PathName pathname)
        {
            this.pathname = pathname.pathname;
        }

        // Derived class Dir
        public class Dir : PathName
        {
            /// <summary>
            /// These converters wrap each string returned by System.IO in a Dir or a File, and the
            /// constructor normalises its backslashes to DirectorySeparatorChar.
            /// </summary>
            static Converter<string, Dir> SubdirDelegate =
                   delegate(string dirStr) { return new Dir(dirStr); };

            static Converter<string, File> SubfileDelegate =
                   delegate(string fileStr) { return new File(fileStr); };

            /// <summary>
            /// Throws InvalidPathName if '*' or '?' appears anywhere, because wildcard paths must
            /// be built as Pattern. The check runs after normalisation, so the message shows the
            /// cleaned path with its spaces escaped.
            /// </summary>
            public Dir(string pathname)
                : base(pathname)
            {
                if (this.pathname.IndexOfAny(Wildcards.WildcardChars.ToCharArray()) >= 0)
                {
                    PathName.Exception.InvalidPathName e = new PathName.Exception.InvalidPathName("Invalid PathName " + DialogFullName + "\n\nWildcards not allowed. Use Path.Pattern instead.");
                    throw e;
                }
            }

            /// <summary>
            /// The empty Dir is the identity for the + operators. It is also what Parent yields for
            /// a path that has no separator.
            /// </summary>
            public Dir()
                : this(String.Empty) { }

            public Dir(Dir dir)
                : base(dir.pathname) { }

            public override Dir Directory
            {
                get { return this; }
            }

            public override PathName NewObjectOfType(string pathname)
            {
                return new Dir(pathname);
            }

            public override PathName Substring(int startIndex, int length)
            {
                // Leading separators are removed, so Substring(1) of "a/b" gives "b" instead of
                // "/b".
                return new Dir(this.pathname.Substring(startIndex, length).TrimStart("/\\".ToCharArray()));
            }

            public override PathName Replace(PathName oldValue, PathName newValue)
            {
                // Replaces plain text anywhere in the string, not only whole segments. The result
                // goes through the Dir constructor again, so it is re-cleaned and throws if
                // newValue brings in a wildcard.
                return new Dir(this.pathname.Replace(oldValue.FullName, newValue.FullName));
            }

            public override int GetHashCode()
            {
                return this.pathname.GetHashCode();
            }

            /// <summary>
            /// Uses a case-sensitive ordinal comparison, which matches the hash code above.
            /// </summary>
            public override bool Equals(object obj)
            {
                Dir dir = obj as Dir;
                if (dir == null)
                { return false; }
                return this.pathname.Equals(dir.pathname);
            }

            public bool Equals(Dir dir)
            {
                return dir != null && this.pathname.Equals(dir.pathname);
            }

            public bool Exists
            {
                get { return System.IO.Directory.Exists(FullName); }
            }

            public bool Empty
            {
                // True when the directory has no subdirectories and no files. A missing directory
                // makes System.IO throw instead of returning false.
                get { return (System.IO.Directory.GetDirectories(FullName).Length <= 0) && (System.IO.Directory.GetFiles(FullName).Length <= 0); }
            }

            /// <summary>
            /// Every listing overload funnels into the two-argument forms, which default to "*.*"
            /// and a top-level-only search.
            /// </summary>
            public List<Dir> GetDirectories()
            {
                return GetDirectories("*.*");
            }

            public List<Dir> GetDirectories(bool recursive)
            {
                return GetDirectories(recursive, "*.*");
            }

            public List<Dir> GetDirectories(string searchPattern)
            {
                return GetDirectories(false, searchPattern);
            }

            public List<Dir> GetDirectories(bool recursive, string searchPattern)
            {
                // The returned paths start with FullName. Passing recursive switches the search to
                // SearchOption.AllDirectories.
                string[] dirStrings = System.IO.Directory.GetDirectories(FullName, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                List<string> dirStringsList = new List<string>(dirStrings);
                return dirStringsList.ConvertAll<Dir>(SubdirDelegate);
            }

            public List<File> GetFiles()
            {
                return GetFiles(false, "*.*");
            }

            public List<File> GetFiles(bool recursive)
            {
                return GetFiles(recursive, "*.*");
            }

            public List<File> GetFiles(string searchPattern)
            {
                return GetFiles(false, searchPattern);
            }

            public List<File> GetFiles(bool recursive, string searchPattern)
            {
                string[] fileStrings = System.IO.Directory.GetFiles(FullName, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                List<string> fileStringsList = new List<string>(fileStrings);
                return fileStringsList.ConvertAll<File>(SubfileDelegate);
            }

            /// <summary>
            /// Joins the two with one separator after trimming the right side's leading separators.
            /// The result kind follows the right operand: Dir gives Dir, File gives File, and
            /// anything else gives Pattern. If either side is empty, the other operand is returned
            /// itself. Example: Dir "a" + (PathName)File "/b.txt" gives File "a/b.txt". The
            /// base-class name helpers land here because NewObjectOfType is typed PathName.
            /// </summary>
            static public PathName operator +(Dir dir, PathName path)
            {
                if (path.FullName.Length <= 0)
                {
                    return dir;
                }

                if (dir.FullName.Length <= 0)
                {
                    return path;
                }

                if (path is Dir)
                {
                    return new Dir(dir.FullName + PathName.DirectorySeparatorChar + path.FullName.TrimStart(PathName.DirectorySeparatorChar));
                }
                else if (path is File)
                {
                    return new File(dir.FullName + PathName.DirectorySeparatorChar + path.FullName.TrimStart(PathName.DirectorySeparatorChar));
                }

                return new Pattern(dir.FullName + PathName.DirectorySeparatorChar + path.FullName.TrimStart(PathName.DirectorySeparatorChar));
            }

            /// <summary>
            /// Chosen over the PathName overload when both operands are statically Dir. Unlike that
            /// overload, it does not strip leading separators from dir2.
            /// </summary>
            static public Dir operator +(Dir dir1, Dir dir2)
            {
                if (dir2.FullName.Length <= 0)
                {
                    return dir1;
                }

                if (dir1.FullName.Length <= 0)
                {
                    return dir2;
                }

                return new Dir(dir1.FullName + PathName.DirectorySeparatorChar + dir2.FullName);
            }
        }

        // Derived class File
        public class File : PathName
        {
            /// <summary>
            /// Follows the same wildcard rule as Dir: any '*' or '?' throws InvalidPathName.
            /// </summary>
            public File(string pathname)
                : base(pathname)
            {
                if (this.pathname.IndexOfAny(Wildcards.WildcardChars.ToCharArray()) >= 0)
                {
                    PathName.Exception.InvalidPathName e = new PathName.Exception.InvalidPathName("Invalid PathName " + DialogFullName + "\n\nWildcards not allowed. Use Path.Pattern instead.");
                    throw e;
                }
            }

            public File(File file)
                : this(file.pathname) { }

            public override Dir Directory
            {
                // Computed by Parent, and empty when the path has no separator.
                get { return this.Parent; }
            }

            public override PathName NewObjectOfType(string pathname)
            {
                return new File(pathname);
            }

            /// <summary>
            /// Hashes without case, so it agrees with the case-insensitive Equals below and the
            /// same file matches as a dictionary key whatever its case.
            /// </summary>
            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.pathname);
            }

            public override bool Equals(object obj)
            {
                File file = obj as File;
                return file != null && this.pathname.Equals(file.pathname, StringComparison.OrdinalIgnoreCase);
            }

            public bool Equals(File file)
            {
                return file != null && this.pathname.Equals(file.pathname, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// A slice that ends past the last separator is the file part and gives a File; a slice
            /// that ends at or before it gives a Dir. Trailing separators are trimmed, and leading
            /// ones only when startIndex &gt; 0. Example with "a/b/c.txt", last separator at 3:
            /// Substring(0, 3) gives Dir "a/b", and Substring(3, 6) gives "/c.txt", which is
            /// trimmed to File "c.txt". With no separator the bound is 0, so any non-empty slice is
            /// a File.
            /// </summary>
            public override PathName Substring(int startIndex, int length)
            {
                int lastValidChar = this.pathname.LastIndexOf(PathName.DirectorySeparatorChar);
                if (lastValidChar < 0)
                {
                    lastValidChar = 0;
                }
                if ((startIndex + length) > lastValidChar)
                {
                    return new File(this.pathname.Substring(startIndex, length)
                                                      .TrimEnd(PathName.DirectorySeparatorChar)
                                                      .TrimStart((startIndex > 0 ? PathName.DirectorySeparatorChar.ToString() : "").ToCharArray()));
                }
                else
                {
                    return new Dir(this.pathname.Substring(startIndex, length)
                                                      .TrimEnd(PathName.DirectorySeparatorChar)
                                                      .TrimStart((startIndex > 0 ? PathName.DirectorySeparatorChar.ToString() : "").ToCharArray()));
                }
            }

            public override PathName Replace(PathName oldValue, PathName newValue)
            {
                // The result is always a File, so a replacement that brings in a wildcard throws
                // in the constructor.
                return new File(this.pathname.Replace(oldValue.FullName, newValue.FullName));
            }

            public bool Exists
            {
                get { return System.IO.File.Exists(FullName); }
            }

            /// <summary>
            /// When both operands are statically typed, this overload is more specific than Dir's
            /// PathName overload and returns File. It joins the raw strings without trimming the
            /// file's leading separator.
            /// </summary>
            static public File operator +(Dir dir, File file)
            {
                if (dir.FullName.Length <= 0)
                {
                    return file;
                }

                return new File(dir.pathname + PathName.DirectorySeparatorChar + file.pathname);
            }
        }

        // Derived class Pattern
        public class Pattern : PathName
        {
            public Pattern(string pathname)
                : base(pathname)
            {
                if ((this.pathname.LastIndexOf(PathName.DirectorySeparatorChar) >= 0) &&
                        (this.pathname.Substring(0, this.pathname.LastIndexOf(PathName.DirectorySeparatorChar)).IndexOfAny(Wildcards.WildcardChars.ToCharArray()) >= 0))
                {
                    PathName.Exception.InvalidPathName e = new PathName.Exception.InvalidPathName("Invalid PathName " + DialogFullName + "\n\nWildcards not allowed before final pattern.");
                    throw e;
                }
            }

            public override PathName NewObjectOfType(string pathname)
            {
                return new Pattern(pathname);
            }

            public override Dir Directory
            {
                get {
                    if (this.pathname.IndexOfAny(Wildcards.WildcardChars.ToCharArray()) >= 0)
                    { return this.Parent; }
                    return new Dir(this.pathname);
                }
            }

            public override PathName Substring(int startIndex, int length)
            {
                // Splits on the same rule as File: a slice ending past the last separator stays a
                // Pattern, and any other slice is a Dir. Unlike File, it never trims leading
                // separators.
                if ((startIndex + length) > Math.Max(this.pathname.LastIndexOf(PathName.DirectorySeparatorChar), 0))
                {
                    return new Pattern(this.pathname.Substring(startIndex, length)
                                                      .TrimEnd(PathName.DirectorySeparatorChar));
                }
                else
                {
                    return new Dir(this.pathname.Substring(startIndex, length)
                                               .TrimEnd(PathName.DirectorySeparatorChar));
                }
            }

            public override PathName Replace(PathName oldValue, PathName newValue)
            {
                string newPathName = this.pathname.Replace(oldValue.FullName, newValue.FullName);
                if (newPathName.IndexOfAny(Wildcards.WildcardChars.ToCharArray()) >= 0)
                {
                    return new Pattern(newPathName);
                }
                return new Dir(newPathName);
            }

            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.pathname);
            }

            public override bool Equals(object obj)
            {
                Pattern pattern = obj as Pattern;
                return pattern != null && this.pathname.Equals(pattern.pathname, StringComparison.OrdinalIgnoreCase);
            }

            public bool Equals(Pattern pattern)
            {
                return pattern != null && this.pathname.Equals(pattern.pathname, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Returns a Pattern, and the joined string passes the Pattern check again.
            /// </summary>
            static public Pattern operator +(Dir dir, Pattern pattern)
            {
                if (dir.FullName.Length <= 0)
                {
                    return pattern;
                }

                return new Pattern(dir.FullName + PathName.DirectorySeparatorChar + pattern.FullName);
            }
        }

        // member accessors
        public string FullName
        { get { return pathname; } }

        public int Length
        { get { return FullName.Length; } }

        /// <summary>
        /// When there is no separator, LastIndexOf gives -1, so the substring starts at 0 and the
        /// whole path is returned.
        /// </summary>
        public string Name                                   // Returns rightmost name without path.
        { get { return pathname.Substring(pathname.LastIndexOf(PathName.DirectorySeparatorChar)+1); } }

        public string NameWithoutExtension
        {
            get
            {
                // Cuts at the last dot in Name, so "archive.tar.gz" gives "archive.tar" and
                // ".meta" gives an empty string.
                string name = Name;
                int extensionStarts = name.LastIndexOf('.');
                return extensionStarts >= 0 ? name.Substring(0, extensionStarts) : name;
            }
        }

        public string Extension
        {
            get
            {
                // A dot counts only when it lies after the last separator, so "a.b/c" has no
                // extension while "a/b.c" has "c". The dot itself is not included.
                int extensionStarts = pathname.LastIndexOf('.');
                int directoryEnds = pathname.LastIndexOf(PathName.DirectorySeparatorChar);
                return (extensionStarts > directoryEnds) ? pathname.Substring(extensionStarts + 1) : String.Empty;
            }
        }

        public string DialogFullName                            // used to escape spaces for commandline
        {
            // Wildcards.ConvertChars turns each space into "%20". The InvalidPathName messages use
            // this form.
            get { return Wildcards.ConvertChars(pathname, ' '.ToString()); }
        }

        public Dir Parent
        {
            get
            {
                // Substring(0, lastSeperator) ends exactly at the last separator, which File and
                // Pattern place on the Dir side, and Dir.Substring always returns a Dir, so the
                // cast never yields null for these types. Example: "a/b/c.txt" gives Dir "a/b",
                // and "c.txt" gives the empty Dir.
                int lastSeperator = pathname.LastIndexOf(PathName.DirectorySeparatorChar);
                return Substring(0, (lastSeperator >= 0) ? lastSeperator : 0) as Dir;
            }
        }


        public override string ToString()
        {
            return FullName;
        }

        public bool StartsWith(PathName path)
        {
            // Tests the raw prefix without case and without a segment boundary, so "abc" starts
            // with "ab". PathMatch adds the boundary check.
            return pathname.StartsWith(path.pathname, StringComparison.OrdinalIgnoreCase);
        }

        public bool EndsWith(File file)
        {
            return pathname.EndsWith(file.pathname, StringComparison.OrdinalIgnoreCase);
        }

        public PathName Substring(int startIndex)
        {
            // Returns the tail from startIndex to the end. The derived Substring decides what kind
            // it is.
            return Substring(startIndex, Length - startIndex);
        }

        // returns a copy of string with new startIndex
        public PathName TrimStart(Dir dir)
        {
            // Example: File "a/b/c.txt" trimmed by Dir "a" takes Substring(1), "/b/c.txt", which
            // File.Substring turns into File "b/c.txt". When the prefix does not match, a clone
            // comes back.
            return StartsWith(dir) ? Substring(dir.Length) : Clone();
        }

        // returns a copy of string with new startIndex
        public PathName TrimNameStart(string nameStart)
        {
            // Rebuilds the path as Parent + a new object of this type. The join goes through Dir's
            // operator + over PathName, so the kind is kept. Example: File "dir/pre_x.txt" with
            // "pre_" gives File "dir/x.txt". When there is no separator, Parent is empty and the
            // operator returns the new name alone.
            return ((Name.StartsWith(nameStart)) ? (Parent + NewObjectOfType(Name.Substring(nameStart.Length))) : Clone());
        }

        public PathName TrimNameEnd(string nameEnd)
        {
            string nameWithoutExtension = NameWithoutExtension;
            // Matches against the name without its extension, then puts the extension back.
            // Example: "dir/x_old.txt" with "_old" gives "dir/x.txt", and "dir/x_old" gives
            // "dir/x".
            return (nameWithoutExtension.EndsWith(nameEnd)) ? (Parent + NewObjectOfType(nameWithoutExtension.Substring(0, nameWithoutExtension.Length - nameEnd.Length) + ((Extension.Length > 0) ? ("."+Extension) : String.Empty))) : Clone();
        }

        public PathName InsertNameStart(string prefix)
        {
            // A null prefix counts as empty, giving a new object with the same name.
            return Parent + NewObjectOfType(((prefix != null) ? prefix : String.Empty) + Name);
        }

        public PathName InsertNameEnd(string suffix)
        {
            // The suffix goes before the extension, so "dir/x.txt" with "_new" gives
            // "dir/x_new.txt". A null suffix counts as empty.
            return Parent + NewObjectOfType(NameWithoutExtension + ((suffix != null) ? suffix : String.Empty) + "." + Extension);
        }

        public PathName SetExtension(string extension)
        {
            int extensionStarts = pathname.LastIndexOf('.');
            int directoryEnds = pathname.LastIndexOf(PathName.DirectorySeparatorChar);

            // Example: "a/b.txt" with ".cs" is cut at the dot to "a/b" and becomes "a/b.cs".
            // "a.d/b" has no dot after its last separator, so it becomes "a.d/b.cs".
            int nameEnds = (extensionStarts > directoryEnds) ? extensionStarts : pathname.Length;
            // Trailing dots are trimmed off the base path, and passing null removes the
            // extension.
            return NewObjectOfType(pathname.Substring(0, nameEnds).TrimEnd('.') + ((extension != null) ? "." + extension.Trim(".".ToCharArray()) : String.Empty));
        }

        public PathName Clone()
        {
            // Built through NewObjectOfType, so the copy has the same derived type and passes its
            // constructor checks again.
            return NewObjectOfType((string)pathname.Clone());
        }

        /// <summary>
        /// Example with this path as "Assets/Foo/Bar.cs": the path "Assets/Foo" sets isInRoot
        /// because the next character is a separator. The path "Assets/Fo" passes StartsWith but
        /// fails that check.
        /// </summary>
        public bool PathMatch(PathName path, PathMatchStyle pathMatchStyle)
        {
            bool isRoot    = false;
            bool isInRoot  = false;
            bool isInMeta  = false;

            if (StartsWith(path))
            {
                isRoot   = ( pathname.Length == path.Length );
                isInRoot = ( pathname.Length > path.Length && pathname[path.Length] == DirectorySeparatorChar );
                // True only when the remainder is exactly ".meta" and this path is a File, because
                // the Substring of a Dir or Pattern never equals a File. Example:
                // "Assets/Foo.meta" matched against "Assets/Foo".
                isInMeta = ( pathname.Length > path.Length && Substring(path.Length).Equals(new File(".meta")) );
            }

            // Computed whatever StartsWith gave. It is true when path occurs anywhere in this
            // path, not only at the start or at segment boundaries.
            bool isSubdir = ( pathname.IndexOf(path.FullName) >= 0 );


            bool pathMatch = false;
            // Each style combines a different set of flags, and a style not listed leaves the
            // result false.
            switch ( pathMatchStyle )
            {
            case PathMatchStyle.RootStartsBelow:              pathMatch = ( isInRoot ); break;
            case PathMatchStyle.RootStartsAt:                 pathMatch = ( isRoot || isInRoot ); break;
            case PathMatchStyle.RootStartsAtWithMeta:         pathMatch = ( isRoot || isInRoot || isInMeta ); break;
            case PathMatchStyle.AnySubstring:                 pathMatch = ( isSubdir ); break;
            }

            return pathMatch;
        }

        protected string CleanPath(string path)
        {
            List<string> pathSplits = new List<string>(path.Split(PathName.DirectorySeparatorChar));
            // The loop starts at index 1, so a leading "." or ".." is kept: "../a" stays as is,
            // while "a/./b" becomes "a/b" and "a/../b" becomes "b". After a ".." pair is removed,
            // the index steps back two to recheck the element that slid into place. The i > 0
            // guard covers index 0 when it is reached that way.
            for (int i = 1; i < pathSplits.Count; i++)
            {
                if (pathSplits[i] == ".")
                {
                    pathSplits.RemoveAt(i);
                    i -= 1;
                }
                else if (pathSplits[i] == ".." && i > 0)
                {
                    pathSplits.RemoveRange(i-1, 2);
                    i -= 2;
                }
            }
            return String.Join(PathName.DirectorySeparatorChar.ToString(), pathSplits.ToArray());
        }

        /// <summary>
        /// Base of the path exceptions, nested so that catching PathName.Exception covers all of
        /// them. The wildcard checks in the constructors throw InvalidPathName.
        /// </summary>
        public class Exception : ApplicationException
        {
            public Exception(string message)
                : base(message)
            { }
            public Exception(string message, System.Exception inner)
                : base(message, inner)
            { }

            public class InvalidPathName : PathName.Exception
            {
                public InvalidPathName(string message)
                    : base(message)
                { }
                public InvalidPathName(string message, System.Exception inner)
                    : base(message, inner)
                { }
            }

            public class InvalidParam : PathName.Exception
            {
                public InvalidParam(string message)
                    : base(message)
                { }
                public InvalidParam(string message, System.Exception inner)
                    : base(message, inner)
                { }
            }
        }

        /// <summary>
        /// Returns the argument cast to File. For any other kind it reports through Debug.Error and
        /// then, if that call returns, passes back null.
        /// </summary>
        public static File PathToFile(PathName pathName)
        {
            File file = pathName as File;
            if ( file == null )
            {
                Debug.Error("Path is not a valid file: " + pathName);
            }
            return file;
        }
    }
}
