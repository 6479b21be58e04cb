/*
 * Holds a serializable result made of a success flag, a message and character data.
 */
using System;
using CC;
using Newtonsoft.Json;

[Serializable]
public class CharacterResponseData
{
    public bool success;
    public string message;
    public CC_CharacterData data;
}
