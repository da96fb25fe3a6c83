/*
 * Empty subclass: all TemplateBlankModel CRUD behavior comes from BaseCrudService.
 */
using Velsabex.Services.Interfaces;
using JalriTo;

namespace Velsabex.Services;

public class TemplatesBlanksService : BaseCrudService<TemplateBlankModel> {
}
