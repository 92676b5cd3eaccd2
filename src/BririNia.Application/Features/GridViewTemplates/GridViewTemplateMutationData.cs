/*
 * The input for creating or updating a template. Sharing is given as employee ids, not emails.
 */
using BririNia.Domain.Model;

namespace BririNia.Application.Features.GridViewTemplates;

public sealed record GridViewTemplateMutationData(
    string StorageKey,
    string Name,
    string? PayloadJson,
    GridViewTemplateVisibility Visibility,
    IReadOnlyCollection<int> SharedEmployeeIds);
