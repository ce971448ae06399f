namespace TRN2 { }
