namespace IRC4
{
    /// <summary>
    /// Constantes utilisées à plusieurs endroits dans le programme.
    /// </summary>
    class CONSTS
    {
        //Fiche de travail excel
        public const string RelayWorkSheet = "IRC Relays";

        //Case de début de lecture des relai
        public const int StartRow = 3;

        //Nombres de voies IRC Par défaut.
        public const int MaxIRCBoard = 10;
        /// <summary>
        /// With StartRow 3 this spans 16 rows, two per relay for 8 relays.
        /// </summary>
        public const int EndRow = 18;

        //Coloone de début et de fin de lecture d'un relai
        public const string StartCol = "A";
        /// <summary>
        /// Columns A to F hold one relay row.
        /// </summary>
        public const string EndCol = "F";

        //Case où est stocké le numéro du slot IRC actuel dans le fichier Excel
        public const int HeaderRow = 2;

        //Texte de repérage du slot IRC dans la fiche excel.
        public const string IRCSlot_Text = "Relay configuration IRC SLOT";

        //Nombres de relais par IRC
        public const byte NbRelay = 8;

        //Taille maximale du programme LI en byte
        public const uint MaxLICodeSize = 512;

        //Caractère de substitution pour l'équation en cours
        public const string SubstEquation = "@@@@";
    }
}
