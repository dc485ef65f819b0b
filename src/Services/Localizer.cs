/*
 * Supplies every user-facing string in French or English from two in-memory tables keyed by
 * identifier. Initialize picks the current table from the UI culture, SetLanguage and Toggle
 * switch it later, and Get looks keys up in whichever table is current. Callers fill the
 * placeholder values through string.Format. French is active until one of the setters runs, and a
 * key that cannot be found is returned unchanged as its own text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DorvaVan.Services
{
    public static class Localizer
    {
        /// <summary>
        /// French table, grouped by the screen or service each block of keys feeds. The entries use
        /// indexer assignment, so a repeated key silently overwrites the earlier value instead of
        /// throwing as Add would. Values containing {0}, {1} or {2} are composite format strings:
        /// with the arguments 300, 2800 and 2500, Txt_WallHeight renders "Hauteur du mur : 300 mm
        /// (2800 - 2500)". Dates use day-first patterns, and the "/" in them is replaced by the
        /// current culture's date separator. The trial length is written here as the literal 7, so
        /// it does not follow TrialService.TRIAL_DAYS.
        /// </summary>
        private static readonly Dictionary<string, string> _fr = new()
        {
            // Window
            ["Win_MainTitle"]        = "GARLATOR — Faux Plafonds  |  ZALDATRO",
            ["Win_ActivTitle"]       = "GARLATOR FauxPlafond — Activation de la licence",
            ["Hdr_Subtitle"]         = " — FAUX PLAFONDS AUTOMATIQUES",
            ["Hdr_WebsiteTooltip"]   = "Ouvrir le site ZALDATRO",
            // Rooms
            ["Lbl_Pieces"]           = "PIÈCES",
            ["Btn_All"]              = "Tout",
            ["Btn_None"]             = "Aucun",
            ["Lbl_Level"]            = "Niveau :",
            ["Opt_AllLevels"]        = "(Tous les niveaux)",
            // Mode groupbox
            ["Grp_Mode"]             = "Mode de création",
            ["Rb_Simple"]            = "Plafond uni — Couvre toute la pièce",
            ["Rb_Caissons"]          = "Plafond avec caissons (périphériques et/ou centraux)",
            // Main ceiling
            ["Grp_Main"]             = "Plafond principal",
            ["Lbl_CeilingType"]      = "Type de plafond :",
            ["Lbl_Height"]           = "Hauteur du sol :",
            // Peripheral
            ["Grp_Peripheral"]       = "Caissons périphériques",
            ["Chk_HasPeripheral"]    = "Activer les caissons périphériques",
            ["Lbl_CeilingTypeShort"] = "Type plafond :",
            ["Lbl_CaissonWidth"]     = "Largeur des caissons :",
            ["Rb_Uniform"]           = "Uniforme (4 côtés identiques)",
            ["Rb_PerSide"]           = "Par côté (N/S/E/O)",
            ["Lbl_Offset"]           = "Décalage :",
            ["Lbl_North"]            = "Nord :",
            ["Lbl_South"]            = "Sud :",
            ["Lbl_East"]             = "Est :",
            ["Lbl_West"]             = "Ouest :",
            // Wall
            ["Grp_Wall"]             = "Mur de fermeture périphérique",
            ["Chk_HasWall"]          = "Ajouter un mur entre le plafond et les caissons",
            ["Lbl_WallType"]         = "Type de mur :",
            ["Txt_WallInfoDefault"]  = "Hauteur mur : calculée automatiquement",
            // Central coffers
            ["Grp_Central"]          = "Caisson central (optionnel)",
            ["Chk_HasCentral"]       = "Ajouter un caisson central",
            ["Lbl_OffsetFromWalls"]  = "Décalage depuis les murs de la pièce :",
            ["Txt_AutoDimensions"]   = "Les dimensions du caisson sont calculées automatiquement.",
            ["Lbl_FromEachWall"]     = "depuis chaque mur",
            ["Chk_CentralWall"]      = "Ajouter un mur autour du caisson central",
            // Status messages
            ["Sts_Loading"]          = "Prêt — Chargement des données du projet...",
            ["Sts_Ready"]            = "Prêt — Sélectionnez les pièces et configurez le plafond.",
            ["Sts_Refreshing"]       = "Actualisation en cours...",
            ["Sts_Creating"]         = "Création de {0} plafond(s) en cours...",
            ["Sts_Success"]          = "✓  {0} plafond(s) créé(s) avec succès.",
            ["Sts_Warnings"]         = "⚠  {0} créé(s) avec {1} avertissement(s).",
            // Misc
            ["Lbl_Selected"]         = "{0} pièce(s) sélectionnée(s)",
            ["Txt_WallHeight"]       = "Hauteur du mur : {0:F0} mm  ({1:F0} - {2:F0})",
            ["Txt_WallWarning"]      = "⚠ La hauteur des caissons doit être inférieure au plafond principal",
            ["Btn_Refresh"]          = "↻ Actualiser",
            ["Btn_Close"]            = "Fermer",
            ["Btn_Create"]           = "Créer les plafonds",
            // MessageBox strings
            ["Msg_SelectRoom"]       = "Veuillez sélectionner au moins une pièce.",
            ["Msg_SelectMainType"]   = "Veuillez sélectionner un type de plafond principal.",
            ["Msg_SelectCaissonType"]= "Veuillez sélectionner un type de plafond pour les caissons.",
            ["Msg_SuccessTitle"]     = "GARLATOR — Faux Plafonds",
            ["Msg_SuccessText"]      = "{0} plafond(s) créé(s) avec succès.",
            ["Msg_WarningTitle"]     = "GARLATOR — Résultat",
            ["Msg_WarningText"]      = "{0} plafond(s) créé(s).\n\nAvertissements :\n{1}",
            ["Msg_GarlatorTitle"]         = "GARLATOR",
            // Activation window
            ["Act_Title"]            = "GARLATOR FAUX PLAFONDS",
            ["Act_Subtitle"]         = "ZALDATRO  |  Activation de la licence",
            ["Act_EnterKey"]         = "Entrez votre clé de licence :",
            ["Act_KeyFormat"]        = "Format : XXXXX-XXXXX-XXXXX-XXXXX",
            ["Act_BuyLicense"]       = "Achetez votre licence sur ",
            ["Act_Cancel"]           = "Annuler",
            ["Act_Activate"]         = "  Activer  ",
            ["Act_Validating"]       = "Validation...",
            ["Act_Connecting"]       = "Connexion au serveur de licences...",
            ["Act_EmptyKey"]         = "Veuillez entrer votre clé de licence.",
            ["Act_UnexpectedError"]  = "Erreur inattendue. Réessayez.",
            // License service messages
            ["Lic_EmptyKey"]         = "Clé de licence vide.",
            ["Lic_NoInternet"]       = "Connexion impossible. Vérifiez votre internet et réessayez.",
            ["Lic_Corrupted"]        = "Licence locale corrompue. Réactivez votre licence.",
            ["Lic_KeyMismatch"]      = "La clé ne correspond pas à la licence enregistrée.",
            ["Lic_Expired"]          = "Licence expirée le {0:dd/MM/yyyy}.\nRenouvelez sur www.zaldatro.com",
            ["Lic_ExpiredOffline"]   = "Licence expirée le {0:dd/MM/yyyy}.",
            ["Lic_Valid"]            = "Licence valide — expiration : {0:dd/MM/yyyy}.",
            ["Lic_ValidOffline"]     = "Licence valide (hors ligne) — expiration : {0:dd/MM/yyyy}.",
            ["Lic_ReadError"]        = "Erreur de lecture de la licence locale.",
            ["Lic_Invalid"]          = "Licence invalide. Vérifiez votre clé.",
            // Trial
            ["Trial_Tooltip"]        = "GARLATOR FauxPlafond — Essai gratuit : {0} jour(s) restant(s)",
            ["Trial_Expired"]        = "Votre essai de 7 jours est terminé.\nActivez votre licence sur www.zaldatro.com",
            ["Trial_Active"]         = "Essai gratuit — {0} jour(s) restant(s).",
            // Sélection depuis le modèle
            ["Btn_PickFromModel"]    = "📍 Sélectionner dans le modèle",
            ["Sts_Picking"]          = "Cliquez sur les pièces dans Revit — Entrée pour valider, Échap pour annuler",
            ["Sts_PickDone"]         = "📍 {0} pièce(s) ajoutée(s) depuis le modèle.",
            ["Sts_PickCancelled"]    = "Sélection annulée.",
        };

        /// <summary>
        /// English table holding the same keys in the same order as the French one, so switching
        /// language never changes which keys resolve. A key added to only one table is not looked
        /// up in the other: Get returns the key name itself. Dates here are month-first, so day 5
        /// of month 3 shows as 03/05 in English and 05/03 in French. The 7 in Trial_Expired is also
        /// literal text here.
        /// </summary>
        private static readonly Dictionary<string, string> _en = new()
        {
            // Window
            ["Win_MainTitle"]        = "GARLATOR — Automatic Ceilings  |  ZALDATRO",
            ["Win_ActivTitle"]       = "GARLATOR FauxPlafond — License Activation",
            ["Hdr_Subtitle"]         = " — AUTOMATIC CEILINGS",
            ["Hdr_WebsiteTooltip"]   = "Open ZALDATRO website",
            // Rooms
            ["Lbl_Pieces"]           = "ROOMS",
            ["Btn_All"]              = "All",
            ["Btn_None"]             = "None",
            ["Lbl_Level"]            = "Level:",
            ["Opt_AllLevels"]        = "(All levels)",
            // Mode groupbox
            ["Grp_Mode"]             = "Creation mode",
            ["Rb_Simple"]            = "Flat ceiling — Covers the entire room",
            ["Rb_Caissons"]          = "Ceiling with coffers (peripheral and/or central)",
            // Main ceiling
            ["Grp_Main"]             = "Main ceiling",
            ["Lbl_CeilingType"]      = "Ceiling type:",
            ["Lbl_Height"]           = "Height from floor:",
            // Peripheral
            ["Grp_Peripheral"]       = "Peripheral coffers",
            ["Chk_HasPeripheral"]    = "Enable peripheral coffers",
            ["Lbl_CeilingTypeShort"] = "Ceiling type:",
            ["Lbl_CaissonWidth"]     = "Coffer width:",
            ["Rb_Uniform"]           = "Uniform (all 4 sides equal)",
            ["Rb_PerSide"]           = "Per side (N/S/E/W)",
            ["Lbl_Offset"]           = "Offset:",
            ["Lbl_North"]            = "North:",
            ["Lbl_South"]            = "South:",
            ["Lbl_East"]             = "East:",
            ["Lbl_West"]             = "West:",
            // Wall
            ["Grp_Wall"]             = "Peripheral closing wall",
            ["Chk_HasWall"]          = "Add a wall between ceiling and coffers",
            ["Lbl_WallType"]         = "Wall type:",
            ["Txt_WallInfoDefault"]  = "Wall height: calculated automatically",
            // Central coffers
            ["Grp_Central"]          = "Central coffer (optional)",
            ["Chk_HasCentral"]       = "Add a central coffer",
            ["Lbl_OffsetFromWalls"]  = "Offset from room walls:",
            ["Txt_AutoDimensions"]   = "Coffer dimensions are calculated automatically.",
            ["Lbl_FromEachWall"]     = "from each wall",
            ["Chk_CentralWall"]      = "Add a wall around the central coffer",
            // Status messages
            ["Sts_Loading"]          = "Ready — Loading project data...",
            ["Sts_Ready"]            = "Ready — Select rooms and configure the ceiling.",
            ["Sts_Refreshing"]       = "Refreshing...",
            ["Sts_Creating"]         = "Creating {0} ceiling(s)...",
            ["Sts_Success"]          = "✓  {0} ceiling(s) created successfully.",
            ["Sts_Warnings"]         = "⚠  {0} created with {1} warning(s).",
            // Misc
            ["Lbl_Selected"]         = "{0} room(s) selected",
            ["Txt_WallHeight"]       = "Wall height: {0:F0} mm  ({1:F0} - {2:F0})",
            ["Txt_WallWarning"]      = "⚠ Coffer height must be lower than the main ceiling",
            ["Btn_Refresh"]          = "↻ Refresh",
            ["Btn_Close"]            = "Close",
            ["Btn_Create"]           = "Create ceilings",
            // MessageBox strings
            ["Msg_SelectRoom"]       = "Please select at least one room.",
            ["Msg_SelectMainType"]   = "Please select a main ceiling type.",
            ["Msg_SelectCaissonType"]= "Please select a ceiling type for the coffers.",
            ["Msg_SuccessTitle"]     = "GARLATOR — Automatic Ceilings",
            ["Msg_SuccessText"]      = "{0} ceiling(s) created successfully.",
            ["Msg_WarningTitle"]     = "GARLATOR — Result",
            ["Msg_WarningText"]      = "{0} ceiling(s) created.\n\nWarnings:\n{1}",
            ["Msg_GarlatorTitle"]         = "GARLATOR",
            // Activation window
            ["Act_Title"]            = "GARLATOR AUTOMATIC CEILINGS",
            ["Act_Subtitle"]         = "ZALDATRO  |  License Activation",
            ["Act_EnterKey"]         = "Enter your license key:",
            ["Act_KeyFormat"]        = "Format: XXXXX-XXXXX-XXXXX-XXXXX",
            ["Act_BuyLicense"]       = "Purchase your license at ",
            ["Act_Cancel"]           = "Cancel",
            ["Act_Activate"]         = "  Activate  ",
            ["Act_Validating"]       = "Validating...",
            ["Act_Connecting"]       = "Connecting to license server...",
            ["Act_EmptyKey"]         = "Please enter your license key.",
            ["Act_UnexpectedError"]  = "Unexpected error. Please try again.",
            // License service messages
            ["Lic_EmptyKey"]         = "Empty license key.",
            ["Lic_NoInternet"]       = "Connection failed. Check your internet and try again.",
            ["Lic_Corrupted"]        = "Local license corrupted. Please re-activate your license.",
            ["Lic_KeyMismatch"]      = "The key does not match the registered license.",
            ["Lic_Expired"]          = "License expired on {0:MM/dd/yyyy}.\nRenew at www.zaldatro.com",
            ["Lic_ExpiredOffline"]   = "License expired on {0:MM/dd/yyyy}.",
            ["Lic_Valid"]            = "License valid — expires: {0:MM/dd/yyyy}.",
            ["Lic_ValidOffline"]     = "License valid (offline) — expires: {0:MM/dd/yyyy}.",
            ["Lic_ReadError"]        = "Error reading local license.",
            ["Lic_Invalid"]          = "Invalid license. Please check your key.",
            // Trial
            ["Trial_Tooltip"]        = "GARLATOR FauxPlafond — Free trial: {0} day(s) remaining",
            ["Trial_Expired"]        = "Your 7-day trial has ended.\nActivate your license at www.zaldatro.com",
            ["Trial_Active"]         = "Free trial — {0} day(s) remaining.",
            // In-model selection
            ["Btn_PickFromModel"]    = "📍 Select from model",
            ["Sts_Picking"]          = "Click on rooms in Revit — Enter to confirm, Escape to cancel",
            ["Sts_PickDone"]         = "📍 {0} room(s) added from model.",
            ["Sts_PickCancelled"]    = "Selection cancelled.",
        };

        /// <summary>
        /// _lang and _current are assigned only in SetLanguage and always together, so
        /// CurrentLanguage and Get never disagree. Both start as French.
        /// </summary>
        private static string _lang = "fr";
        private static Dictionary<string, string> _current = _fr;

        /// <summary>
        /// Reports "fr" or "en", the only two values SetLanguage can store.
        /// </summary>
        public static string CurrentLanguage => _lang;

        public static void Initialize()
        {
            // Only the two-letter language of the UI culture is used, so fr-FR, fr-CA and fr-BE
            // all give French. Any other culture, including the invariant culture ("iv"), gives
            // English.
            var cul = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            SetLanguage(cul.Equals("fr", StringComparison.OrdinalIgnoreCase) ? "fr" : "en");
        }

        public static void SetLanguage(string lang)
        {
            // Only the exact lower-case string "fr" selects French; "FR", null or any other value
            // falls to English.
            _lang    = lang == "fr" ? "fr" : "en";
            _current = _lang == "fr" ? _fr : _en;
        }

        /// <summary>
        /// Flips between the two tables, so two calls in a row return to the starting language.
        /// </summary>
        public static void Toggle() => SetLanguage(_lang == "fr" ? "en" : "fr");

        /// <summary>
        /// Returns the translation for the current language, or the key itself when it is missing
        /// or its stored value is null. An absent entry therefore shows up as its identifier in the
        /// UI instead of throwing.
        /// </summary>
        public static string Get(string key) =>
            _current.TryGetValue(key, out string? v) ? (v ?? key) : key;
    }
}
