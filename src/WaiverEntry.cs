/*
 * Entries pair a generic id with a pending or approved status.
 */
namespace GarreMex.Waiver.Api;

public enum WaiverStatus { Pending, Approved }

public record WaiverEntry<TID>(TID Id, WaiverStatus Status);
