// Stand-in for the character-customizer asset's CC_CharacterData: the saved look of a customized
// character, as a login server returns it.
using System;

namespace CC
{
    [Serializable]
    public class CC_CharacterData
    {
        public string CharacterName;
    }
}
