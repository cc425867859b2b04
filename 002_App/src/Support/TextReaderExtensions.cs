    /*
     * Reads one line from a TextReader into a caller-supplied char buffer starting at offset aa,
     * doubling the buffer when full. It returns the buffer, which may be a new array, and reports
     * through ab how many characters were written. Null means end of input with nothing read.
     */
    namespace Support 
    { 
        using System; 
        internal static class TextReaderExtensions 
        { 
            public static char[] ReadLineChars(this System.IO.TextReader y, 
                char[] z, 
                int aa, 
                out int ab) 
            { 
                int ac = aa, i; 
                char[] au = z; 

                var isPrevCharCarriageReturn = false; 
                while (true) 
                { 
                    i = y.Read(); 
                    var addToBuffer = true; 
                    if (i == -1) 
                    { 
                        // We're at EOF 
                        ab = ac - aa; 
                        // A last line without a newline is still returned; null only when nothing
                        // came before EOF, while an empty line ended by a newline returns the
                        // buffer with ab of 0.
                        return ab > 0 ? au : null; 
                    } 

                    var c = (char)i; 
                    switch (c) 
                    { 
                        // Note: On Linux, line ending is \n. On windows it is \r\n 
                        //  Let the \r be, but don't treat it as a line-break char 
                        case '\n': 
                            ab = ac - aa; 
                            return au; 
                        // A single carriage return is dropped, so a CR LF ending leaves no CR;
                        // each further consecutive CR is kept, so CR CR LF leaves one.
                        case '\r': 
                            if (isPrevCharCarriageReturn) 
                            { 
                                Append(ref ac, ref au, '\r'); 
                            } 

                            isPrevCharCarriageReturn = true; 
                            addToBuffer = false; 
                            break; 
                        default: 
                            isPrevCharCarriageReturn = false; 
                            break; 
                    } 

                    if (addToBuffer) 
                    { 
                        Append(ref ac, ref au, c); 
                    } 
                } 
            } 

            private static void Append(ref int y, 
                ref char[] z, 
                char aa) 
            { 
                if (y >= z.Length) 
                { 
                    // Doubling keeps appends amortised constant time; callers must use the
                    // returned array, not the one passed in.
                    var newArr = new char[z.Length * 2]; 
                    Array.Copy(z, newArr, z.Length); 
                    z = newArr; 
                } 

                z[y] = aa; 
                y++; 
            } 
        } 
    } 
