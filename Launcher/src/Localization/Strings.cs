/*
 * Supplies the application's UI text in French or English from one observable object, chosen by a
 * language code that starts as French. Each property getter decides at read time, mostly through
 * T, so no text is cached and every read follows the current Language value. Setting Language
 * raises one PropertyChanged with an empty name, which makes WPF bindings on the object re-read
 * all of its properties together. Category names kept in French are mapped to English only for
 * display, through a case-insensitive table. Properties ending in Format return composite format
 * strings whose numbered placeholders the callers fill, and several others are fragments with
 * leading or trailing spaces meant to be joined to other text.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Launcher.Localization;

/// <summary>
/// French-first UI strings (with an English fallback for every key). Bindable via
/// <c>{Binding Source={x:Static loc:Strings.Instance}, Path=...}</c>; switching <see cref="Language"/>
/// raises PropertyChanged with an empty name so all bindings re-evaluate at once.
/// </summary>
public sealed class Strings : ObservableObject
{
    /// <summary>
    /// Shared instance that XAML reaches through x:Static. The class has no declared constructor,
    /// so its implicit public one still allows other instances. Each of those would keep its own
    /// language and notify only its own bindings, so a language switch has to be made on this
    /// instance to reach the bound UI.
    /// </summary>
    public static Strings Instance { get; } = new();
    /// <summary>
    /// Current language code. Only the exact string "fr" selects French, and the comparison is
    /// ordinal and case-sensitive, so "FR", "en", "de" or null all produce the English text.
    /// </summary>
    private string _language = "fr";

    /// <summary>
    /// Reading returns the raw code, not a normalized one. Writing it is the only way to change
    /// which text the getters return.
    /// </summary>
    public string Language
    {
        get => _language;
        set
        {
            // Assigning the code already in use returns here without raising anything. For
            // example, setting "fr" while the code is "fr" avoids a full rebinding pass.
            if (_language == value) return;
            // The field is updated before the notification, so bindings that re-read during the
            // event already get text in the new language.
            _language = value;
            // An empty property name means "every property changed". A specific name would refresh
            // only that one binding and leave the rest of the UI in the old language.
            OnPropertyChanged(string.Empty);
        }
    }

    /// <summary>
    /// Uses string ==, which is ordinal. A null assigned through Language is stored and simply
    /// makes this false, giving English.
    /// </summary>
    private bool IsFr => _language == "fr";
    /// <summary>
    /// Every bilingual getter passes the French literal first and the English one second, and T
    /// returns one of them unchanged. Both arguments are plain literals, so a read costs no
    /// formatting. Swapping the order in any call would show that property in the wrong language.
    /// </summary>
    private string T(string fr, string en) => IsFr ? fr : en;

    /// <summary>
    /// Feminine French form "Toutes", kept separate from FilterAll's masculine "Tous" even though
    /// both read "All" in English. Merging the two keys would break the French grammar of one of
    /// the labels.
    /// </summary>
    public string AllTileLabel => T("Toutes", "All");

    /// <summary>Library category names are stored in French. Translated on display only, when
    /// Language=en.</summary>
    private static readonly Dictionary<string, string> CategoryTranslationsToEnglish = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Action"] = "Action", ["Aventure"] = "Adventure", ["RPG"] = "RPG", ["Stratégie (RTS)"] = "Strategy (RTS)",
        ["Tir (FPS/TPS)"] = "Shooter (FPS/TPS)", ["Horreur"] = "Horror", ["Survie"] = "Survival", ["Zombie"] = "Zombie",
        ["Simulation"] = "Simulation", ["Sport"] = "Sports", ["Course"] = "Racing", ["Combat"] = "Fighting",
        ["Hack and Slash"] = "Hack and Slash", ["Plateforme"] = "Platformer", ["Puzzle / Réflexion"] = "Puzzle",
        ["MOBA"] = "MOBA", ["Battle Royale"] = "Battle Royale", ["Bac à sable"] = "Sandbox", ["Open World"] = "Open World",
        ["City & Settlement Builders"] = "City & Settlement Builders", ["Roguelike"] = "Roguelike", ["Metroidvania"] = "Metroidvania",
        ["Party Game"] = "Party Game", ["Visual Novel"] = "Visual Novel", ["Rythme"] = "Rhythm", ["Éducatif"] = "Educational", ["Autre"] = "Other",
    };

    /// <summary>
    /// In French the input is returned as is. In English it is looked up ignoring case, and a name
    /// missing from the table, such as a user-made category, passes through unchanged. For example,
    /// with Language "en", "horreur" matches the "Horreur" entry and returns "Horror", while
    /// "Indie" returns "Indie". A null category is returned as null in French but makes the
    /// dictionary lookup throw in English. Being a method, it is not re-run by the empty-name
    /// notification on its own, so displayed results must be requested again after a switch.
    /// </summary>
    public string TranslateCategory(string category) =>
        IsFr || !CategoryTranslationsToEnglish.TryGetValue(category, out var translated) ? category : translated;

    // ── Navigation / shell ──────────────────────────────────────────
    public string NavLibrary => T("01  BIBLIOTHÈQUE", "01  LIBRARY");
    /// <summary>
    /// The two-digit prefix and the double space belong to the label text in both languages, so the
    /// menu numbering stays the same after switching.
    /// </summary>
    public string NavFavorites => T("02  FAVORIS", "02  FAVORITES");
    public string NavRecent => T("03  RÉCENTS", "03  RECENT");
    public string NavMostPlayed => T("04  PLUS JOUÉS", "04  MOST PLAYED");
    // Library sort/filter controls
    public string SortByLabel => T("Trier par", "Sort by");
    /// <summary>
    /// Sort option labels are separate keys from the editor's GameFieldName, even though the texts
    /// match, so each screen can change independently.
    /// </summary>
    public string SortByName => T("Nom", "Name");
    public string SortByPlaytime => T("Temps de jeu", "Playtime");
    public string SortByReleaseDate => T("Date de sortie", "Release date");
    /// <summary>
    /// Tooltip text only. Which direction is current is not part of this string.
    /// </summary>
    public string SortDirectionTooltip => T("Inverser le sens du tri", "Reverse sort direction");
    /// <summary>
    /// Heading for the installed-state filter whose three options follow. FilterAll uses the
    /// masculine "Tous" to agree with "jeux".
    /// </summary>
    public string FilterByLabel => T("Afficher", "Show");
    public string FilterAll => T("Tous", "All");
    public string FilterInstalledOnly => T("Installés seulement", "Installed only");
    public string FilterNotInstalledOnly => T("Non installés seulement", "Not installed only");
    /// <summary>
    /// The emoji and the double space are part of the value in both languages, so an icon change
    /// has to be made in both literals.
    /// </summary>
    public string NavCategories => T("🎮  Catégories", "🎮  Categories");
    public string NavCollections => T("📚  Collections", "📚  Collections");
    public string NavSettings => T("05  PARAMÈTRES", "05  SETTINGS");
    public string NavMaps => T("🗺  Cartes interactives", "🗺  Interactive maps");
    /// <summary>
    /// Service and platform names are identical in both languages, so these return fixed literals
    /// without calling T and never change with Language.
    /// </summary>
    public string NavMapGenie => "MapGenie";
    public string NavWand => "Wand";
    public string NavGameMappers => "GameMappers";
    public string PlatformWindows => "Windows";
    public string PlatformMac => "macOS";
    public string PlatformLinux => "Linux";
    public string NavScanMaps => T("🔍  Scanner ma bibliothèque", "🔍  Scan my library");
    public string NavServers => T("06  SERVEURS", "06  SERVERS");
    public string NavAbout => T("ℹ  À propos", "ℹ  About");

    // ── Library page ────────────────────────────────────────────────
    public string SectionLibrary => T("Bibliothèque", "Library");
    /// <summary>
    /// Ends in a single ellipsis character, not three dots, in both languages.
    /// </summary>
    public string SearchPlaceholder => T("Rechercher dans la bibliothèque…", "Search your library…");
    public string CoverSignalLabel => T("SIGNAL JAQUETTES", "COVER SIGNAL");
    public string PhosphorLabel => T("PHOSPHORE", "PHOSPHOR");
    public string TrueColorLabel => T("COULEUR", "COLOR");
    public string SectionFavorites => T("Favoris", "Favorites");
    public string SectionRecent => T("Récents", "Recent");
    public string SectionMostPlayed => T("Plus joués", "Most played");
    public string SectionCategories => T("Catégories", "Categories");
    public string SectionCollections => T("Collections", "Collections");
    public string SectionSettings => T("Paramètres", "Settings");
    public string SectionServers => T("Serveurs", "Servers");
    public string SectionAbout => T("À propos", "About");
    public string ScanButton => T("🔍 Scanner mes jeux", "🔍 Scan my games");
    public string AddGameButton => T("+ Ajouter un jeux", "+ Add a game");
    public string CardSizeLabel => T("Taille des cartes", "Card size");
    public string GridViewTooltip => T("Vue grille", "Grid view");
    public string ListViewTooltip => T("Vue liste", "List view");
    /// <summary>
    /// One-argument composite format whose {0} is the count. For example, 12 gives "12 jeux" in
    /// French and "12 games" in English.
    /// </summary>
    public string GamesCountFormat => T("{0} jeux", "{0} games");
    /// <summary>
    /// Ends in a colon and a trailing space (French also puts a space before the colon), so a
    /// profile name can be appended directly.
    /// </summary>
    public string GHubProfileLabel => T("🎮 Profil G HUB : ", "🎮 G HUB Profile: ");
    public string StatusLabel => T("STATUT", "STATUS");

    // Game card overlay buttons
    public string PlayTooltip => T("Jouer", "Play");
    /// <summary>
    /// Card overlay tooltips are single words with no placeholders.
    /// </summary>
    public string EditTooltip => T("Modifier", "Edit");
    public string FavoriteTooltip => T("Favori", "Favorite");
    public string DeleteTooltip => T("Supprimer", "Delete");

    // ── Game detail banner ──────────────────────────────────────────
    public string PlayButtonWithLabel => T("▶ Jouer", "▶ Play");
    /// <summary>
    /// Paired with StatusMissing for the banner's state text. StatusNotInstalled further down is a
    /// separate key with different wording.
    /// </summary>
    public string StatusInstalled => T("Installé", "Installed");
    public string StatusMissing => T("Introuvable", "Missing");
    public string MultiplayerTooltip => T("Multi-joueurs", "Multiplayer");
    public string CoopTooltip => T("Coop", "Co-op");
    public string ControllerTooltip => T("Manette", "Controller");
    /// <summary>
    /// Parenthesized "none" for pickers, while HeroNoneProfileLabel below is the bare word for
    /// banner display. The two are not interchangeable.
    /// </summary>
    public string NoneProfileLabel => T("(aucun)", "(none)");
    public string HeroNoneProfileLabel => T("Aucun", "None");

    // ── Game editor window ──────────────────────────────────────────
    public string GameFieldName => T("Nom", "Name");
    public string GameFieldExecutable => T("Exécutable", "Executable");
    public string BrowseButton => T("Parcourir...", "Browse...");
    public string GameFieldIcon => T("Icône / jaquette", "Icon / cover art");
    public string GameFieldBanner => T("Bannière (image de fond)", "Banner (background image)");
    public string GameFieldTrainer => T("Trainer / programme additionnel (optionnel)", "Trainer / companion program (optional)");
    /// <summary>
    /// Long hint kept as one literal per language and split across source lines only at the
    /// argument boundary.
    /// </summary>
    public string GameFieldTrainerHint => T("Déplacé dans le dossier Trainers de l'application et renommé d'après le jeu (le fichier d'origine est retiré de son emplacement actuel). Laisser vide si non utilisé.",
        "Moved into the app's Trainers folder and renamed after the game (removed from its original location). Leave empty if not used.");
    public string AutoLaunchTrainerLabel => T("Lancer automatiquement avec le jeu", "Launch automatically with the game");
    public string TrainerTooltip => T("Lancer le trainer", "Launch the trainer");
    public string SteamStoreTooltip => T("Ouvrir la page du magasin Steam", "Open the Steam store page");
    /// <summary>
    /// {0} is hours and {1} is minutes. For example, 3 and 5 give "3 h 5 min de jeu" or "3h 5m
    /// played". The format does not pad minutes, so 5 stays "5", not "05".
    /// </summary>
    public string PlaytimeHoursFormat => T("{0} h {1} min de jeu", "{0}h {1}m played");
    /// <summary>
    /// Minutes-only variant with a single {0}. For example, 45 gives "45 min de jeu" or "45m
    /// played".
    /// </summary>
    public string PlaytimeMinutesFormat => T("{0} min de jeu", "{0}m played");
    public string SteamIntegrationTitle => T("Intégration Steam", "Steam integration");
    public string SteamIntegrationSubtitle => T("Récupère automatiquement les descriptions/images officielles, et (avec ta clé API) ton vrai temps de jeu.",
        "Automatically fetch official descriptions/artwork, and (with your API key) your real playtime.");
    public string EnrichStoreButton => T("Mettre à jour images/infos Steam...", "Update Steam images/info...");
    public string SteamApiKeyLabel => T("Clé API Steam (steamcommunity.com/dev/apikey)", "Steam API key (steamcommunity.com/dev/apikey)");
    public string SteamId64Label => T("SteamID64", "SteamID64");
    public string SyncPlaytimeButton => T("Synchroniser le temps de jeu", "Sync playtime");
    public string SteamSyncStatus => T("Statut", "Status");
    /// <summary>
    /// Plain message with no placeholder, shown instead of SteamSyncInProgress when the required
    /// key fields are empty.
    /// </summary>
    public string SteamIntegrationStatusMissingKey => T("Renseigne ta clé API et ton SteamID64 avant de synchroniser.", "Enter your API key and SteamID64 before syncing.");
    public string SteamSyncInProgress => T("Synchronisation en cours...", "Syncing...");
    /// <summary>
    /// The "(x)" suffix covers both singular and plural, so one format serves every count, e.g. 1
    /// gives "1 jeu(x) mis à jour.".
    /// </summary>
    public string SteamSyncSuccessFormat => T("{0} jeu(x) mis à jour.", "{0} game(s) updated.");
    /// <summary>
    /// Same wording as SteamImportFailedFormat but a separate key, so editing one does not change
    /// the other.
    /// </summary>
    public string SteamSyncFailedFormat => T("Échec : {0}", "Failed: {0}");

    public string SteamImportLibraryButton => T("Importer ma bibliothèque Steam", "Import my Steam library");
    public string StatusNotInstalled => T("Non installé", "Not installed");
    public string SteamImportWindowTitle => T("Importer ma bibliothèque Steam", "Import my Steam library");
    public string SteamImportInProgress => T("Recherche des jeux possédés...", "Looking up owned games...");
    /// <summary>
    /// {0} is the current position and {1} is the total. For example, 3 and 40 give "Import
    /// 3/40..." or "Importing 3/40...".
    /// </summary>
    public string SteamImportProgressFormat => T("Import {0}/{1}...", "Importing {0}/{1}...");
    public string SteamImportNoneFound => T("Tous tes jeux Steam sont déjà dans la bibliothèque.", "All your Steam games are already in the library.");
    public string SteamImportFoundFormat => T("{0} jeu(x) Steam pas encore dans la bibliothèque.", "{0} Steam game(s) not yet in the library.");
    public string SteamImportFailedFormat => T("Échec : {0}", "Failed: {0}");
    public string SteamImportButton => T("Importer la sélection", "Import selection");

    public string SteamEnrichWindowTitle => T("Mettre à jour depuis Steam", "Update from Steam");
    /// <summary>
    /// Used during the checking pass, while SteamEnrichApplyProgressFormat below covers the
    /// updating pass. Both take position {0} and total {1}.
    /// </summary>
    public string SteamEnrichProgressFormat => T("Vérification {0}/{1}...", "Checking {0}/{1}...");
    public string SteamEnrichApplyProgressFormat => T("Mise à jour {0}/{1}...", "Updating {0}/{1}...");
    public string SteamEnrichNoneFound => T("Aucun jeu Steam dans la bibliothèque.", "No Steam game in the library.");
    /// <summary>
    /// The em dash and the clause about images and descriptions belong to the single format, whose
    /// only argument is the count {0}.
    /// </summary>
    public string SteamEnrichFoundFormat => T("{0} jeu(x) Steam trouvé(s) — images toujours rafraîchies, description si vide.", "{0} Steam game(s) found — images always refreshed, description only if empty.");
    public string SteamEnrichApplyButton => T("Mettre à jour la sélection", "Update selection");
    public string SteamEnrichImagesOnlyLabel => T("(images seulement — description déjà présente)", "(images only — description already present)");
    public string GameFieldMap => T("Cartes interactives (recherche automatique, modifiable)", "Interactive maps (auto-searched, editable)");
    /// <summary>
    /// {0} is a map site name, e.g. "Wand" gives "Open the map on Wand".
    /// </summary>
    public string MapTooltipFormat => T("Ouvrir la carte sur {0}", "Open the map on {0}");
    public string MapSearchInProgress => T("Recherche de cartes en cours...", "Searching for maps...");
    public string MapSearchFoundFormat => T("{0} carte(s) trouvée(s)", "{0} map(s) found");
    public string MapSearchNoneFound => T("Aucune carte trouvée", "No map found");
    public string MapSearchFailed => T("Recherche de cartes indisponible (hors ligne ?)", "Map search unavailable (offline?)");
    public string GameFieldDescription => T("Description (affichée dans la bannière)", "Description (shown in the banner)");
    /// <summary>
    /// The limit of three appears only in the label text. Nothing in this class enforces it.
    /// </summary>
    public string GameFieldCategories => T("Catégories (jusqu'à 3)", "Categories (up to 3)");
    public string GameFieldArguments => T("Arguments de lancement", "Launch arguments");
    public string GameFieldGHubProfile => T("Profil G HUB", "G HUB Profile");
    public string GameFieldNotes => T("Notes", "Notes");
    public string CancelButton => T("Annuler", "Cancel");
    public string SaveButton => T("Enregistrer", "Save");
    /// <summary>
    /// Validation messages are full sentences with no placeholders.
    /// </summary>
    public string ValidationNameRequired => T("Le nom est requis.", "Name is required.");
    public string ValidationExeRequired => T("Le chemin de l'exécutable est requis et doit exister.", "The executable path is required and must exist.");
    /// <summary>
    /// File-dialog filter syntax: description and pattern alternate, separated by pipes. This one
    /// holds two pairs, executables first and then all files. Only the descriptions are translated,
    /// and the patterns must stay identical and in the same positions in both languages.
    /// </summary>
    public string ExeFileFilter => T("Exécutables (*.exe)|*.exe|Tous les fichiers (*.*)|*.*", "Executables (*.exe)|*.exe|All files (*.*)|*.*");
    /// <summary>
    /// One pair lists several extensions separated by semicolons in both its description and its
    /// pattern. Adding an extension means editing both halves in both languages.
    /// </summary>
    public string ImageFileFilter => T("Images (*.png;*.jpg;*.jpeg;*.ico)|*.png;*.jpg;*.jpeg;*.ico|Tous les fichiers (*.*)|*.*", "Images (*.png;*.jpg;*.jpeg;*.ico)|*.png;*.jpg;*.jpeg;*.ico|All files (*.*)|*.*");
    /// <summary>
    /// A single description|pattern pair with no all-files entry, so the dialog offers only .json.
    /// </summary>
    public string JsonFileFilter => T("Fichier JSON (*.json)|*.json", "JSON file (*.json)|*.json");

    // ── Add/Edit Collection window ───────────────────────────────────
    public string AddCollectionWindowTitle => T("Ajouter une collection", "Add a collection");
    public string AddCollectionButton => T("+ Ajouter une collection", "+ Add a collection");
    public string CollectionFieldName => T("Nom de la collection", "Collection name");
    public string CollectionFieldKeywords => T("Mots-clés (séparés par des virgules)", "Keywords (comma-separated)");
    /// <summary>
    /// Describes the membership rule shown to the user: a keyword found in the game name puts the
    /// game in the collection.
    /// </summary>
    public string CollectionFieldKeywordsHint => T("Un jeu appartient à cette collection si son nom contient un de ces mots.", "A game belongs to this collection if its name contains one of these words.");
    public string ValidationCollectionNameRequired => T("Le nom de la collection est requis.", "The collection name is required.");
    public string ValidationCollectionKeywordsRequired => T("Au moins un mot-clé est requis.", "At least one keyword is required.");
    public string RemoveCollectionTooltip => T("Supprimer cette collection", "Delete this collection");
    /// <summary>
    /// The escaped quotes surround {0}, the collection name, in both languages.
    /// </summary>
    public string RemoveCollectionConfirmFormat => T("Supprimer la collection \"{0}\" ?", "Delete the collection \"{0}\"?");

    // ── Scan window ──────────────────────────────────────────────────
    public string ScanWindowTitle => T("Scanner mes bibliothèques", "Scan my libraries");
    public string SelectAllButton => T("Tout sélectionner", "Select all");
    public string SelectNoneButton => T("Tout désélectionner", "Deselect all");
    public string ManageBlacklistButton => T("🚫 Gérer la liste noire", "🚫 Manage blacklist");
    public string CloseButton => T("Fermer", "Close");
    public string ImportSelectionButton => T("Importer la sélection", "Import selection");
    /// <summary>
    /// Tooltip for the per-row action that adds a program to the scan blacklist.
    /// </summary>
    public string BlacklistItemTooltip => T("Ne plus proposer ce programme", "Don't suggest this program again");

    // ── Settings & Updates ───────────────────────────────────────────
    public string ThemeTitle => T("Thème", "Theme");
    /// <summary>
    /// The em dash is part of the subtitle text in both languages.
    /// </summary>
    public string ThemeSubtitle => T("Couleur d'accent — appliquée immédiatement", "Accent color — applied immediately");
    public string LanguageTitle => T("Langue", "Language");
    public string LanguageSubtitle => T("Choisis la langue de l'interface.", "Choose the interface language.");
    /// <summary>
    /// Language names are translated too, so in English mode the French option reads "French"
    /// rather than its own name.
    /// </summary>
    public string LanguageFrench => T("Français", "French");
    public string LanguageEnglish => T("Anglais", "English");
    public string LibraryCardTitle => T("Bibliothèque", "Library");
    /// <summary>
    /// A fragment, not a sentence. The leading space and the trailing " · " separator are part of
    /// the value, so joining a count, this text, another count and ImagesCachedLabel reads, for
    /// example, "12 game(s) · 30 image(s) cached (".
    /// </summary>
    public string GamesUnitLabel => T(" jeu(x) · ", " game(s) · ");
    /// <summary>
    /// Leading space and trailing open parenthesis are part of the value, so the text placed after
    /// it has to supply the closing parenthesis.
    /// </summary>
    public string ImagesCachedLabel => T(" image(s) en cache (", " image(s) cached (");
    public string OpenDataFolderButton => T("Ouvrir le dossier de données", "Open data folder");
    public string RefreshImagesButton => T("Rafraîchir les images", "Refresh images");
    public string RefreshImagesTooltip => T("Rattrape la bannière panoramique des jeux Steam ajoutés avant que cette fonctionnalité existe.",
        "Backfills the panoramic banner for Steam games added before this feature existed.");
    /// <summary>
    /// Fixed product label shown the same in both languages.
    /// </summary>
    public string GHubCardTitle => "G HUB";
    public string TestGHubButton => T("Tester la connexion", "Test connection");

    /// <summary>
    /// Button text that ends in an ellipsis and opens the profile-copy window titled by the next
    /// property.
    /// </summary>
    public string CopyHeadsetButton => T("Copier des réglages entre profils...", "Copy settings between profiles...");
    public string CopyHeadsetWindowTitle => T("Copier des réglages entre profils", "Copy settings between profiles");
    public string CopyHeadsetSourceLabel => T("Profil source", "Source profile");
    public string CopyHeadsetSectionLabel => T("Section à copier", "Section to copy");
    public string CopyHeadsetTargetsLabel => T("Copier vers", "Copy to");
    public string CopyHeadsetSelectAllButton => T("Tout sélectionner", "Select all");
    public string CopyHeadsetCopyButton => T("Copier", "Copy");
    public string CopyHeadsetCloseButton => T("Fermer", "Close");
    /// <summary>
    /// Full message with no placeholder, shown when no profile has custom settings to copy.
    /// </summary>
    public string CopyHeadsetNoSourceMessage => T("Aucun profil n'a de réglages personnalisés (casque, DPI, éclairage...) à copier.",
        "No profile has custom settings (headset, DPI, lighting...) to copy.");
    /// <summary>
    /// {0} receives the error text from the failed load.
    /// </summary>
    public string CopyHeadsetLoadErrorFormat => T("Impossible de charger les profils G HUB : {0}", "Could not load G HUB profiles: {0}");
    /// <summary>
    /// {0} is the number of target profiles written to.
    /// </summary>
    public string CopyHeadsetSuccessFormat => T("Copié vers {0} profil(s).", "Copied to {0} profile(s).");
    public string CopyHeadsetErrorFormat => T("Échec de la copie : {0}", "Copy failed: {0}");
    public string ImportExportTitle => T("Import / Export", "Import / Export");
    /// <summary>
    /// States the import rule shown to users: entries already present are skipped, matching
    /// ImportSuccessFormat's second count.
    /// </summary>
    public string ImportExportSubtitle => T("Exporte ta bibliothèque en JSON pour la sauvegarder, ou importe-la sur un autre PC (les jeux déjà présents sont ignorés).",
        "Export your library to JSON to back it up, or import it on another PC (games already present are skipped).");
    public string ExportButton => T("Exporter...", "Export...");
    public string ImportButton => T("Importer...", "Import...");
    public string UpdatesTitle => T("Mises à jour", "Updates");
    /// <summary>
    /// The trailing space is in both literals, so a version number can be appended right after it.
    /// It still goes through T although the two texts are the same.
    /// </summary>
    public string VersionLabel => T("Version ", "Version ");
    /// <summary>
    /// Starts with a space and an em dash so it can follow the version text directly.
    /// </summary>
    public string UpdatesText => T(" — vérification automatique non disponible pour l'instant.", " — automatic check not available yet.");
    public string CheckForUpdateButton => T("Vérifier les mises à jour", "Check for updates");
    public string UpdateCheckingText => T("Vérification en cours...", "Checking...");
    /// <summary>
    /// {0} comes right after a literal "v", so callers pass the bare version number, e.g. "1.4"
    /// gives "(v1.4)".
    /// </summary>
    public string UpdateUpToDateFormat => T("Tu utilises déjà la dernière version (v{0}).", "You're already on the latest version (v{0}).");
    /// <summary>
    /// Phrased as a yes/no question, with {0} as the bare version number after "v".
    /// </summary>
    public string UpdateAvailableFormat => T("Mise à jour disponible : v{0}. L'installer maintenant ?", "Update available: v{0}. Install it now?");
    public string UpdateDownloadingText => T("Téléchargement et installation...", "Downloading and installing...");
    public string UpdateFailedFormat => T("Échec de la mise à jour : {0}", "Update failed: {0}");
    public string ChangeLocationButton => T("Changer l'emplacement...", "Change location...");
    public string DataLocationPickerTitle => T("Choisir le nouveau dossier de données", "Choose the new data folder");
    /// <summary>
    /// {0} is the current data folder and {1} the new one. The \n escapes put each path on its own
    /// line, and the double \n leaves a blank line before the warning about clearing and
    /// restarting.
    /// </summary>
    public string DataLocationConfirmFormat => T("Déplacer toutes les données de\n{0}\nvers\n{1} ?\n\nL'ancien dossier sera vidé une fois la copie terminée, et l'application va redémarrer.",
        "Move all data from\n{0}\nto\n{1}?\n\nThe old folder will be cleared once the copy is done, and the app will restart.");
    public string DataLocationMigrating => T("Migration en cours...", "Migrating...");
    public string DataLocationFailedFormat => T("Échec de la migration : {0}", "Migration failed: {0}");
    /// <summary>
    /// Plain message with no placeholder, shown once migration is done and before the restart it
    /// announces.
    /// </summary>
    public string DataLocationRestartPrompt => T("Migration terminée. L'application va redémarrer.", "Migration complete. The app will now restart.");

    // ── About page ───────────────────────────────────────────────────
    public string AboutTagline => T("Launcher personnel qui rassemble les jeux de plusieurs plateformes (Steam, Epic Games, Battle.net, EA App, Ubisoft Connect, GOG...) dans une seule bibliothèque, avec bascule automatique du profil Logitech G HUB au lancement.",
        "Personal launcher that brings together games from multiple platforms (Steam, Epic Games, Battle.net, EA App, Ubisoft Connect, GOG...) into a single library, with automatic Logitech G HUB profile switching on launch.");

    /// <summary>
    /// Heading placed above the AboutFeatures list.
    /// </summary>
    public string FeaturesTitle => T("Fonctionnalités", "Features");
    /// <summary>
    /// Unlike the other members, this chooses between two whole arrays on IsFr instead of calling
    /// T. It allocates a new array on every read, so changing the returned array affects no later
    /// read. The two lists are matched by position, so a new feature needs an entry at the same
    /// index in both languages.
    /// </summary>
    public string[] AboutFeatures => IsFr
        ? new[]
            {
                "Version 2.0 : nouvelle interface post-apocalyptique inspirée des terminaux militaires, avec châssis en métal rouillé et panneaux encastrés.",
                "Écrans cathodiques bombés avec reflets de verre, vignette, phosphore vert et lignes de balayage.",
                "Jaquettes redimensionnables de 80 à 190 px, avec fondu réglable entre phosphore monochrome et couleurs originales.",
                "Navigation et boutons entièrement redessinés avec pictogrammes vectoriels, états lumineux et favori ambre.",
                "Pages À propos, Paramètres, Serveurs et Scanner harmonisées avec la nouvelle console CRT.",
                "Bibliothèque unifiée : Steam, Epic Games, et un scanner générique pour Battle.net, EA App, Ubisoft Connect, GOG et autres.",
                "Bascule automatique du profil Logitech G HUB au clic sur Jouer.",
                "Catégories (jusqu'à 3 par jeu), Collections par franchise détectées automatiquement, favoris, recherche.",
                "Scanner avec liste noire pour exclure définitivement un programme détecté à tort.",
                "Import / export JSON de la bibliothèque, thème avec couleur d'accent personnalisable.",
                "Cartes interactives : recherche automatique sur MapGenie, Wand et GameMappers à l'ajout d'un jeu, icônes multiples sur la page du jeu, et scan complet de la bibliothèque à la demande.",
                "Trainers : ajout d'un trainer par jeu (déplacé et renommé automatiquement dans le dossier de l'application, détecté automatiquement s'il existe déjà), icône de lancement dédiée et case à cocher pour l'auto-lancement avec le jeu.",
                "Emplacement des données personnalisable, avec migration automatique (fichiers, icônes, trainers) vers un nouveau dossier.",
                "Intégration Steam : bouton page magasin (ouvre directement dans le client Steam), complétion automatique des descriptions/images officielles, et synchronisation du vrai temps de jeu avec ta clé API.",
            }
        : new[]
            {
                "Version 2.0: new post-apocalyptic interface inspired by military terminals, with a rusted metal chassis and recessed panels.",
                "Bulged CRT screens with glass reflections, vignette, green phosphor and scanlines.",
                "Cover art resizable from 80 to 190 px, with an adjustable fade between monochrome phosphor and original colors.",
                "Fully redesigned navigation and buttons with vector icons, illuminated states and an amber favorite indicator.",
                "About, Settings, Servers and Scanner pages updated to match the new CRT console.",
                "Unified library: Steam, Epic Games, and a generic scanner for Battle.net, EA App, Ubisoft Connect, GOG and others.",
                "Automatic Logitech G HUB profile switching when you click Play.",
                "Categories (up to 3 per game), Collections by automatically detected franchise, favorites, search.",
                "Scanner with a blacklist to permanently exclude a wrongly detected program.",
                "JSON import / export of the library, theme with customizable accent color.",
                "Interactive maps: automatic search on MapGenie, Wand and GameMappers when adding a game, multiple icons on the game page, and an on-demand full-library scan.",
                "Trainers: add a trainer per game (automatically moved and renamed into the app's own folder, auto-detected if already present), a dedicated launch icon, and a checkbox for auto-launching it with the game.",
                "Customizable data location, with automatic migration (files, icons, trainers) to a new folder.",
                "Steam integration: a store page button (opens directly in the Steam client), automatic fill-in of official descriptions/artwork, and real playtime sync with your API key.",
            };
    /// <summary>
    /// The heading differs between the languages ("Technique" vs "Technical"), so it still goes
    /// through T.
    /// </summary>
    public string TechniqueTitle => T("Technique", "Technical");
    public string TechniqueText => T("C# / .NET 8 / WPF (MVVM). L'intégration G HUB (GHubSdk) est développée maison : le protocole WebSocket local de lghub_agent.exe a été rétro-ingénieré pour piloter le changement de profil sans dépendre de la détection d'exécutable de G HUB.",
        "C# / .NET 8 / WPF (MVVM). The G HUB integration (GHubSdk) is built in-house: lghub_agent.exe's local WebSocket protocol was reverse-engineered to drive profile switching without relying on G HUB's own executable detection.");
    public string CreditsTitle => T("Crédits", "Credits");
    public string CreditsText => T("Développé par Tavrenko.", "Developed by Tavrenko.");

    // ── Servers page ─────────────────────────────────────────────────
    public string ServersScanButton => T("🔍 Scanner ma bibliothèque", "🔍 Scan my library");
    public string ServersScanFoundFormat => T("{0} jeu(x) avec serveur dédié détecté(s).", "{0} game(s) with a dedicated server detected.");
    public string ServersScanNoneFound => T("Aucun nouveau jeu avec serveur dédié détecté (base de référence limitée — modifie une fiche pour en ajouter manuellement).", "No new game with a dedicated server detected (limited reference database — edit an entry to add one manually).");
    /// <summary>
    /// The escaped quotes repeat the scan button's wording without its icon. In each language the
    /// quoted text must match ServersScanButton, or the instruction will point to a label that does
    /// not exist.
    /// </summary>
    public string ServersEmptyState => T("Aucun jeu avec serveur dédié pour l'instant. Clique sur \"Scanner ma bibliothèque\".", "No game with a dedicated server yet. Click \"Scan my library\".");

    /// <summary>
    /// Server-entry field labels, each a single phrase with no placeholder.
    /// </summary>
    public string ServerFieldAppId => T("AppID (serveur)", "AppID (server)");
    public string ServerFieldInstalled => T("Jeu installé", "Game installed");
    public string ServerFieldServerInstalled => T("Serveur dédié installé", "Dedicated server installed");
    /// <summary>
    /// Tab labels are shorter, plural forms of the installed-state wording and are separate from
    /// FilterInstalledOnly and FilterNotInstalledOnly.
    /// </summary>
    public string ServersTabNotInstalled => T("Non installés", "Not installed");
    public string ServersTabInstalled => T("Installés", "Installed");
    public string ServerFieldWorkshop => T("Workshop Steam", "Steam Workshop");
    public string ServerFieldMaxPlayers => T("Joueurs max", "Max players");
    public string ServerFieldMods => T("Mods", "Mods");
    public string ServerFieldPort => T("Port par défaut", "Default port");
    public string ServerFieldRecommendedSpecs => T("Config recommandée", "Recommended specs");
    public string ServerFieldSetupGuide => T("Guide de configuration", "Setup guide");
    public string ServerFieldNotes => T("Notes", "Notes");
    /// <summary>
    /// The em dash and the parenthetical belong to the disclaimer text in both languages.
    /// </summary>
    public string ServerDatabaseDisclaimer => T("Base indicative (non officielle) — vérifie et corrige au besoin.", "Indicative (unofficial) database — verify and correct as needed.");
    public string ServersAddButton => T("Ajouter", "Add");
    public string ServersRemoveButton => T("Retirer", "Remove");

    // ── Steam friends ──────────────────────────────────────────────────
    public string SteamStatusOffline => T("Hors ligne", "Offline");
    /// <summary>
    /// Presence texts are plain words, while the in-game state below takes the game name as {0}.
    /// </summary>
    public string SteamStatusOnline => T("En ligne", "Online");
    public string SteamStatusBusy => T("Occupé", "Busy");
    public string SteamStatusAway => T("Absent", "Away");
    /// <summary>
    /// {0} is the game name, e.g. "Portal" gives "In-game: Portal".
    /// </summary>
    public string SteamStatusInGameFormat => T("En jeu : {0}", "In-game: {0}");

    public string SyncFriendsButton => T("Synchroniser les amis Steam", "Sync Steam friends");
    public string FriendsSyncFetchingList => T("Récupération de la liste d'amis...", "Fetching friends list...");
    public string FriendsSyncNoneFound => T("Aucun ami Steam sur ce compte.", "No Steam friends on this account.");
    /// <summary>
    /// The escaped quotes name two separate privacy settings, and the message depends on telling
    /// them apart.
    /// </summary>
    public string FriendsSyncPrivateList => T("Ta liste d'amis Steam est privée. Va sur steamcommunity.com/my/edit/settings et mets \"Liste d'amis\" sur Public (distinct du réglage \"Profil\"), puis réessaie.",
        "Your Steam friends list is private. Go to steamcommunity.com/my/edit/settings and set \"Friends List\" to Public (separate from the \"Profile\" setting), then try again.");
    /// <summary>
    /// Three placeholders: {0} is the position, {1} the total and {2} the friend's name. For
    /// example, 2, 10 and "Alex" give "Friend 2/10: Alex...".
    /// </summary>
    public string FriendsSyncProgressFormat => T("Ami {0}/{1} : {2}...", "Friend {0}/{1}: {2}...");
    /// <summary>
    /// {0} is the number of games checked and {1} the number of friends.
    /// </summary>
    public string FriendsSyncSuccessFormat => T("{0} jeu(x) vérifiés auprès de {1} ami(s).", "{0} game(s) checked against {1} friend(s).");
    public string FriendsWhoOwnLabel => T("Amis qui possèdent ce jeu", "Friends who own this game");
    /// <summary>
    /// Close to GameDetailsNoFriends below in meaning but worded differently, so both keys stay
    /// separate.
    /// </summary>
    public string FriendsWhoOwnNoneLabel => T("Aucun de tes amis ne possède ce jeu.", "None of your friends own this game.");
    public string GameDetailsNoFriends => T("Aucun ami ne possède ce jeu.", "No friends own this game.");
    /// <summary>
    /// The emoji is part of the value, with {0} as the friend count.
    /// </summary>
    public string FriendsCountFormat => T("👥 {0} ami(s)", "👥 {0} friend(s)");
    public string SortByFriendsCount => T("Amis qui le possèdent", "Friends who own it");

    public string UnhandledErrorTitle => T("Une erreur est survenue", "An error occurred");
    /// <summary>
    /// The double \n leaves a blank line between the reassurance and {0}, the error text.
    /// </summary>
    public string UnhandledErrorMessageFormat => T("Quelque chose s'est mal passé, mais l'application reste ouverte :\n\n{0}",
        "Something went wrong, but the application stays open:\n\n{0}");

    // ── MainViewModel status messages ────────────────────────────────
    public string StatusReady => T("Prêt.", "Ready.");
    /// <summary>
    /// Status line shown while a launch is under way. LaunchedFormat replaces it on success.
    /// </summary>
    public string LaunchingStatus => T("Lancement...", "Launching...");
    public string GhubNotTested => T("Non testé.", "Not tested.");
    public string GhubTesting => T("Test en cours...", "Testing...");
    /// <summary>
    /// {0} is the number of profiles found. GhubActiveProfileFormat starts with a space so it can
    /// be appended right after this sentence.
    /// </summary>
    public string GhubConnectedFormat => T("Connecté — {0} profil(s) trouvé(s).", "Connected — {0} profile(s) found.");
    public string GhubActiveProfileFormat => T(" Profil actif : {0}.", " Active profile: {0}.");
    /// <summary>
    /// {0} is the failure reason, shown inside parentheses.
    /// </summary>
    public string GhubUnreachableFormat => T("G HUB injoignable ({0})", "G HUB unreachable ({0})");
    /// <summary>
    /// {0} is the number of banners filled in. RefreshImagesNone is the text for zero.
    /// </summary>
    public string RefreshImagesUpdatedFormat => T("{0} bannière(s) rattrapée(s).", "{0} banner(s) backfilled.");
    public string RefreshImagesNone => T("Aucune bannière manquante à rattraper (ou Steam introuvable).", "No missing banner to backfill (or Steam not found).");
    /// <summary>
    /// {0} is the number of games and {1} the destination path.
    /// </summary>
    public string ExportSuccessFormat => T("{0} jeu(x) exporté(s) vers {1}.", "{0} game(s) exported to {1}.");
    public string ExportFailedFormat => T("Échec de l'export : {0}", "Export failed: {0}");
    /// <summary>
    /// {0} counts newly added games and {1} counts entries skipped as already present. For example,
    /// 7 and 3 give "7 new game(s) imported (3 already present, skipped).".
    /// </summary>
    public string ImportSuccessFormat => T("{0} nouveau(x) jeu(x) importé(s) ({1} déjà présent(s), ignoré(s)).", "{0} new game(s) imported ({1} already present, skipped).");
    public string ImportFailedFormat => T("Échec de l'import : {0}", "Import failed: {0}");

    // ── MainViewModel confirmations / launch messages ────────────────
    public string RemoveGameConfirmFormat => T("Retirer \"{0}\" de la bibliothèque ?", "Remove \"{0}\" from the library?");
    public string ConfirmTitle => T("Confirmer", "Confirm");
    /// <summary>
    /// {0} is the missing executable path.
    /// </summary>
    public string LaunchExeNotFoundFormat => T("Exécutable introuvable: {0}", "Executable not found: {0}");
    public string SteamInstallStarted => T("Jeu non installé — installation lancée dans Steam.", "Game not installed — installation started in Steam.");
    public string SteamInstallFailedFormat => T("Jeu non installé, et impossible d'ouvrir Steam : {0}", "Game not installed, and couldn't open Steam: {0}");
    /// <summary>
    /// {0} is the game and {1} the error text, in that order.
    /// </summary>
    public string LaunchFailedFormat => T("Impossible de lancer {0}: {1}", "Could not launch {0}: {1}");
    public string LaunchedFormat => T("{0} lancé.", "{0} launched.");
    /// <summary>
    /// Leading space and parentheses make this a suffix for a launch message, with {0} as the
    /// reason.
    /// </summary>
    public string G13ProfileNotAppliedFormat => T(" (profil G13 non appliqué: {0})", " (G13 profile not applied: {0})");

    // ── G13 layer ─────────────────────────────────────────────────────
    public string G13CardTitle => "G13";
    /// <summary>
    /// One long literal per language describing the G13 layer. It has no placeholders.
    /// </summary>
    public string G13CardSubtitle => T("Couche G13 ajoutée aux profils G HUB : au lancement d'un jeu, le profil G13 du même identifiant s'active en même temps que celui de G HUB. Les touches et macros se règlent dans G13 Control.",
        "G13 layer on top of the G HUB profiles: when a game starts, the G13 profile with the same id is activated together with the G HUB one. Keys and macros are set in G13 Control.");
    public string G13SyncButton => T("Synchroniser les profils G13 depuis G HUB", "Sync G13 profiles from G HUB");
    public string G13NotSynced => T("Pas encore synchronisé.", "Not synced yet.");
    public string G13SyncingText => T("Synchronisation...", "Syncing...");
    /// <summary>
    /// {0} is the number of profiles and {1} the location they were written to.
    /// </summary>
    public string G13SyncedFormat => T("{0} profil(s) publié(s) pour G13 Control dans {1}", "{0} profile(s) published for G13 Control in {1}");
    public string G13SyncFailedFormat => T("Synchronisation impossible: {0}", "Sync failed: {0}");
    public string GameFieldG13Profile => T("Profil G13 à activer", "G13 profile to activate");
    /// <summary>
    /// The parentheses mark this as the automatic choice in a picker, not a profile name.
    /// </summary>
    public string G13ProfileAuto => T("(automatique : même .exe ou même nom)", "(automatic: same .exe or same name)");
    public string GameFieldG13Layer => T("Activer aussi le profil G13 au lancement", "Also activate the G13 profile on launch");
    /// <summary>
    /// Same suffix shape as G13ProfileNotAppliedFormat: a leading space, parentheses and {0} for
    /// the reason.
    /// </summary>
    public string GhubProfileNotAppliedFormat => T(" (profil G HUB non appliqué: {0})", " (G HUB profile not applied: {0})");
    /// <summary>
    /// Suffix with {0} as the reason the trainer did not start. TrainerNotFoundFormat below covers
    /// a missing file.
    /// </summary>
    public string TrainerNotLaunchedFormat => T(" (trainer non lancé: {0})", " (trainer not launched: {0})");
    public string TrainerNotFoundFormat => T(" (trainer introuvable: {0})", " (trainer not found: {0})");

    // ── Stream Deck API answers ──────────────────────────────────────
    public string StreamDeckUnknownGame => T("Jeu introuvable dans la bibliothèque.", "Game not found in the library.");
    /// <summary>
    /// Plain answers with no placeholders, returned as message text.
    /// </summary>
    public string StreamDeckNoSteamStore => T("Ce jeu n'a pas d'ID Steam.", "This game has no Steam id.");
    public string StreamDeckNoTrainer => T("Aucun trainer pour ce jeu.", "No trainer for this game.");

    /// <summary>
    /// Generic yes/no labels with no placeholders.
    /// </summary>
    public string YesLabel => T("Oui", "Yes");
    public string NoLabel => T("Non", "No");

    // ── MainViewModel scan messages ──────────────────────────────────
    public string ScanInProgress => T("Scan de Steam et Epic Games en cours...", "Scanning Steam and Epic Games...");
    /// <summary>
    /// Used when a scan adds nothing. ScanFoundGamesFormat covers a non-zero count.
    /// </summary>
    public string ScanNoNewGames => T("Aucun nouveau jeu trouvé.", "No new games found.");
    public string ScanFoundGamesFormat => T("{0} jeu(x) trouvé(s).", "{0} game(s) found.");
    public string ScanErrorFormat => T("Erreur pendant le scan: {0}", "Error during scan: {0}");
    /// <summary>
    /// French uses guillemets around {0} and English uses straight quotes, so the punctuation
    /// differs per language by design.
    /// </summary>
    public string ScanBlacklistedFormat => T("« {0} » ne sera plus proposé lors des prochains scans.", "\"{0}\" will no longer be suggested in future scans.");

    // ── Map scanner window ───────────────────────────────────────────
    public string MapScanWindowTitle => T("Scanner ma bibliothèque pour des cartes", "Scan my library for maps");
    public string MapScanProgressFormat => T("Vérification {0}/{1}...", "Checking {0}/{1}...");
    public string MapScanNoneFound => T("Aucune nouvelle carte trouvée.", "No new maps found.");
    /// <summary>
    /// The placeholders appear as {1} then {0}: {0} is the number of new maps to add and {1} the
    /// number of games with a map. For example, arguments 2 and 5 give "5 game(s) with a map found,
    /// 2 new to add.". Passing them in the other order would swap the meaning.
    /// </summary>
    public string MapScanFoundFormat => T("{1} jeu(x) avec une carte trouvée, dont {0} nouvelle(s) à ajouter.", "{1} game(s) with a map found, {0} new to add.");
    public string MapScanApplyButton => T("Ajouter les cartes sélectionnées", "Add selected maps");
    /// <summary>
    /// {0} is the list of newly found links, and MapScanAlreadySavedLabel below takes the already
    /// stored ones.
    /// </summary>
    public string MapScanNewLinksLabel => T("Nouveau(x) : {0}", "New: {0}");
    public string MapScanAlreadySavedLabel => T("Déjà enregistré : {0}", "Already saved: {0}");
    public string MapScanAlreadyUpToDateTooltip => T("Déjà à jour, rien à ajouter", "Already up to date, nothing to add");
    /// <summary>
    /// Progress text shown while the site catalogs load, with no placeholder.
    /// </summary>
    public string MapScanLoadingCatalogs => T("Chargement des catalogues MapGenie/Wand/GameMappers...", "Loading MapGenie/Wand/GameMappers catalogs...");

    // ── ScanViewModel messages ───────────────────────────────────────
    public string ScanProgressDetectedFormat => T("{0}: {1} détecté(s), {2} nouveau(x).", "{0}: {1} detected, {2} new.");
    /// <summary>
    /// {0} is the source name and {1} the error text, separated by an em dash.
    /// </summary>
    public string ScanProgressErrorFormat => T("{0}: erreur — {1}", "{0}: error — {1}");

    // ── Blacklist window ─────────────────────────────────────────────
    public string BlacklistWindowTitle => T("Liste noire du scan", "Scan blacklist");
    /// <summary>
    /// Empty-state text with no placeholder.
    /// </summary>
    public string BlacklistEmptyMessage => T("Aucun programme dans la liste noire.", "No programs in the blacklist.");
    /// <summary>
    /// Guillemets in French and straight quotes in English around {0}, the program name.
    /// </summary>
    public string BlacklistRemovedFormat => T("« {0} » a été retiré de la liste noire — il réapparaîtra au prochain scan.", "\"{0}\" was removed from the blacklist — it will reappear on the next scan.");
    /// <summary>
    /// Same text as ServersRemoveButton but a separate key, so the blacklist window and the servers
    /// page can be reworded independently.
    /// </summary>
    public string RemoveButton => T("Retirer", "Remove");
}
