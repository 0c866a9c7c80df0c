/*
 * One named Frederiksberg junction setup, the element of KrydsListe's fields. Nothing in this
 * edition reads a setup's contents (the Copenhagen area is locked), so it carries none.
 */

/// <summary>Et navngivet kryds på Frederiksberg.</summary>
public class KrydsData { }
