/*
 * Immutable records passed to the Stream Deck side: a game summary with its map links, and an
 * action result with a message.
 */
using System;
using System.Collections.Generic;

namespace Shared.StreamDeck;

public sealed record StreamDeckMapLink(string Site, string Url);

public sealed record StreamDeckGame(
    string Id,
    string Name,
    bool Installed,
    bool Favorite,
    DateTime? LastPlayedUtc,
    bool HasTrainer,
    bool HasStore,
    bool Running,
    IReadOnlyList<StreamDeckMapLink> Maps);

public sealed record StreamDeckResult(bool Ok, string Message);
