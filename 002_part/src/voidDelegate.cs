public delegate void voidDelegate();
