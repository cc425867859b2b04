    /*
     * Concatenates three strings after shifting each character by an amount set by its position
     * within its own string.
     */
    namespace Support 
    { 
        using System.Text; 
        internal static class TextShifter 
        { 
            public static string ShiftAndConcat(string y, 
                string z, 
                string aa) 
            { 
                StringBuilder @value = new(); 
                for (var i = 0; i < y.Length; i++) 
                { 
                    // At index i the shift is +(i+1) when i is even and -(i+1) when odd,
                    // restarting at 0 for each string; aaa becomes b_d (97+1, 97-2, 97+3).
                    @value.Append((char)(y[i] + ((i + 1) * ((i % 2) == 0 ? 1 : -1)))); 
                } 

                for (var i = 0; i < z.Length; i++) 
                { 
                    @value.Append((char)(z[i] + ((i + 1) * ((i % 2) == 0 ? 1 : -1)))); 
                } 

                for (var i = 0; i < aa.Length; i++) 
                { 
                    @value.Append((char)(aa[i] + ((i + 1) * ((i % 2) == 0 ? 1 : -1)))); 
                } 

                return @value.ToString(); 
            } 
        } 
    } 
