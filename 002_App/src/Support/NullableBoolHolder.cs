    /*
     * Holds a bool? in a shared, mutable reference; the constructor always starts it non-null.
     */
    namespace Support 
    { 
        internal class NullableBoolHolder 
        { 
            public bool? Value; 
            public NullableBoolHolder(bool y) 
            { 
                Value = y; 
            } 
        } 
    } 
