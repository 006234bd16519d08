/*
 * Declares an empty marker attribute that carries no data.
 */
using System;
using UnityEngine ;

public class PublicVar : System.Attribute {
    public PublicVar(){}
}
