/*
 * Copies one tenant's workflow definitions into another when a tenant is initialized, with each
 * definition's unit links, steps, step units, choices and choice targets. Organization units are
 * paired across the two tenants by DisplayName, and copied rows point at the paired target unit.
 * Old step ids are mapped to new ones, so copied choice targets refer to the copied steps. A
 * definition whose id already exists in the target tenant is passed over, so a rerun only adds
 * what is missing. Everything runs in a unit of work begun here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Organizations;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.EntityFrameworkCore;
using Peltafen.Compliance.MultiTenancy;

namespace Peltafen.Compliance.Workflows
{
    public partial class WorkflowTenantInitializer : ITenantInitializer
    {
        /// <summary>
        /// Runs in position 35 among the tenant initializers; OUs must already exist in the target
        /// tenant for the mapping below. Units, steps and choices in a unit without a copy (a deleted
        /// one) are not copied.
        /// </summary>
        public int Order => 35;

        public async Task InitializeTenantAsync(int fromTenantId, int toTenantId)
        {
            // _unitOfWorkManager.Current inside the loop is this unit; disposing it in the finally
            // block without Complete, as when an exception escapes, rolls it back.
            var uow = _unitOfWorkManager.Begin();
            try
            {

                // Source units come through the context's query filters and are not restricted to
                // fromTenantId here; destination units ignore those filters and are selected by
                // toTenantId alone.
                var source = await _dbContext.OrganizationUnits.ToListAsync();
                var destination = await _dbContext.OrganizationUnits.IgnoreQueryFilters().Where(ou => ou.TenantId == toTenantId).ToListAsync();
                var ouDictionary = new Dictionary<long, OrganizationUnit>();

                foreach (var ou in source)
                {
                    // For example, source unit 7 named Finance and target unit 42 named Finance
                    // give ouDictionary[7] = unit 42; if two target units share a name, the first
                    // one listed wins.
                    var destOu = destination.FirstOrDefault(o => o.DisplayName == ou.DisplayName);
                    if (destOu != null)
                        ouDictionary[ou.Id] = destOu;
                }


                var originalWorkflows = await _dbContext.WorkflowDefinitions.Where(w => w.TenantId == fromTenantId).ToListAsync();
                foreach (var original in originalWorkflows)
                {
                    // Definitions keep their string Id across tenants, so a target row with the
                    // same TenantId and Id means this definition was copied before.
                    if (await _dbContext.WorkflowDefinitions.AnyAsync(w => w.TenantId == toTenantId && w.Id == original.Id))
                        continue;

                    WorkflowDefinition newWf = new WorkflowDefinition();
                    newWf.TenantId = toTenantId;
                    newWf.Id = original.Id;
                    newWf.Name = original.Name;
                    newWf.Code = original.Code;
                    newWf.Description = original.Description;
                    // Only name, code, description and file type are set on the new definition
                    // here; InitialStepId is set later, when that step is copied.
                    newWf.FileTypeId = original.FileTypeId;

                    _dbContext.WorkflowDefinitions.Add(newWf);

                    var ous = await _dbContext.WorkflowDefinitionOUs.Where(o => o.TenantId == fromTenantId && o.WorkflowDefinitionId == original.Id).ToListAsync();
                    if (ous != null)
                        foreach (var sOu in ous.Where(o => ouDictionary.ContainsKey(o.OrganizationUnitId)))
                        {
                            _dbContext.WorkflowDefinitionOUs.Add(new WorkflowDefinitionOU
                            {
                                Level = sOu.Level,
                                OrganizationUnitId = ouDictionary[sOu.OrganizationUnitId].Id,
                                WorkflowDefinitionId = newWf.Id,
                                WorkflowDefinition = newWf
                            });
                        }

                    var steps = await _dbContext.Steps.Where(s => s.TenantId == fromTenantId && s.WorkflowDefinitionId == original.Id).ToListAsync();
                    var stepIds = new Dictionary<string, string>();
                    // A step is copied only when its own OrganizationUnitId has a match; its step
                    // units are then filtered the same way.
                    foreach (var originalStep in steps.Where(s => ouDictionary.ContainsKey(s.OrganizationUnitId)))
                    {
                        // newStep.Id is read before the Step is added, for InitialStepId and for
                        // stepIds, so it must already be assigned when the Step is constructed.
                        Step newStep = new Step();
                        newStep.TenantId = toTenantId;
                        newStep.Code = originalStep.Code;
                        newStep.Description = originalStep.Description;
                        newStep.WorkflowDefinition = newWf;
                        newStep.WorkflowDefinitionId = newWf.Id;
                        newStep.OrganizationUnitId = ouDictionary[originalStep.OrganizationUnitId].Id;
                        newStep.GenerateAttachmentNumber = originalStep.GenerateAttachmentNumber;
                        newStep.AttachmentMaxNumberGen = originalStep.AttachmentMaxNumberGen;
                        // AssigneeID is copied as it stands, with no mapping to the target
                        // tenant's users.
                        newStep.AssigneeID = originalStep.AssigneeID;
                        newStep.CanRevert = originalStep.CanRevert;
                        newStep.CanForward = originalStep.CanForward;
                        newStep.CanPoponed = originalStep.CanPoponed;
                        newStep.Expirable = originalStep.Expirable;
                        newStep.ClosesFileOnCompletion = originalStep.ClosesFileOnCompletion;
                        newStep.DaysNumberToExpire = originalStep.DaysNumberToExpire;
                        newStep.ExpirationMessage = originalStep.ExpirationMessage;
                        newStep.IsEditable = originalStep.IsEditable;
                        newStep.Type = originalStep.Type;
                        newStep.Code2 = originalStep.Code2;
                        newStep.ExpirationFlags = originalStep.ExpirationFlags;
                        newStep.ExpirationTimeUnit = originalStep.ExpirationTimeUnit;
                        newStep.StartExpirationOn = originalStep.StartExpirationOn;
                        newStep.PosponeToConfig = originalStep.PosponeToConfig;
                        newStep.PosponeDaysNumberToExpire = originalStep.PosponeDaysNumberToExpire;
                        newStep.IsInitialStep = originalStep.IsInitialStep;
                        // The new definition gets an InitialStepId only if its source initial step
                        // was itself copied.
                        if (original.InitialStepId == originalStep.Id)
                            newWf.InitialStepId = newStep.Id;

                        _dbContext.Steps.Add(newStep);
                        stepIds[originalStep.Id] = newStep.Id;

                        var stepOus = await _dbContext.StepOrganizationUnits.Where(o => o.StepId == originalStep.Id).ToListAsync();
                        if (stepOus != null)
                            foreach (var sOu in stepOus.Where(o => ouDictionary.ContainsKey(o.OrganizationUnitId)))
                            {
                                _dbContext.StepOrganizationUnits.Add(new StepOrganizationUnit
                                {
                                    Level = sOu.Level,
                                    TargetLevel = sOu.TargetLevel,
                                    OrganizationUnitId = ouDictionary[sOu.OrganizationUnitId].Id,
                                    StepId = newStep.Id,
                                });
                            }
                    }

                    var choices = await _dbContext.Choices.Where(c => c.TenantId == fromTenantId && c.WorkflowDefinitionId == original.Id).ToListAsync();
                    // Choices are gathered both by their own definition id and by the origin
                    // step's definition; a choice found both ways is copied once.
                    choices.AddRange(await _dbContext.Choices.Include(c => c.Origin).Where(c => c.Origin.TenantId == fromTenantId && c.Origin.WorkflowDefinitionId == original.Id).ToListAsync());

                    foreach (var originalChoice in choices.Distinct().Where(c => ouDictionary.ContainsKey(c.Origin.OrganizationUnitId)))
                    {
                        Choice newChoice = new Choice();
                        newChoice.WorkflowDefinition = newWf;
                        newChoice.WorkflowDefinitionId = newWf.Id;
                        // Resolves the origin step by code among the target tenant's steps copied so
                        // far. First throws when none exists, and Origin must be loaded, which only
                        // the second query includes.
                        newChoice.Origin = _dbContext.Steps.Local.First(s => s.TenantId == toTenantId && s.Code == originalChoice.Origin.Code);
                        newChoice.AuthorId = originalChoice.AuthorId;
                        newChoice.ProcessInstanceInfo = originalChoice.ProcessInstanceInfo;
                        newChoice.TargetReferenceType = originalChoice.TargetReferenceType;
                        newChoice.AllowMultipleTargetsUserAssignments = originalChoice.AllowMultipleTargetsUserAssignments;
                        newChoice.ChoiceLabel = originalChoice.ChoiceLabel;
                        newChoice.ForegroundColor = originalChoice.ForegroundColor;
                        newChoice.BackgroundColor = originalChoice.BackgroundColor;
                        newChoice.IconPath = originalChoice.IconPath;

                        _dbContext.Choices.Add(newChoice);

                        // Each target of the source choice is copied onto the new choice, with
                        // tenant and definition switched to the target.
                        var targets = await _dbContext.ChoiceTargets.Where(t => t.ChoiceId == originalChoice.Id).ToListAsync();
                        foreach (var originalTarget in targets)
                        {
                            // StepId goes through stepIds, and a step that was not copied gives
                            // null. WorkflowDefinitionOUId and JobOrganizationUnitId are looked up
                            // in the unit dictionary, keyed by source organization unit id, and
                            // become null without a match. ReferenceId is copied unchanged.
                            _dbContext.ChoiceTargets.Add(new ChoiceTarget
                            {
                                TenantId = toTenantId,
                                ChoiceId = newChoice.Id,
                                OriginId = newChoice.OriginId,
                                ReferenceType = originalTarget.ReferenceType,
                                ReferenceId = originalTarget.ReferenceId,
                                WorkflowDefinitionId = newWf.Id,
                                StepId = originalTarget.StepId != null ? stepIds.GetValueOrDefault(originalTarget.StepId) : null,
                                WorkflowDefinitionOUId = originalTarget.WorkflowDefinitionOUId.HasValue ? ouDictionary.GetValueOrDefault(originalTarget.WorkflowDefinitionOUId.Value)?.Id : null,
                                JobOrganizationUnitId = originalTarget.JobOrganizationUnitId.HasValue ? ouDictionary.GetValueOrDefault(originalTarget.JobOrganizationUnitId.Value)?.Id : null,
                            });
                        }
                    }

                    // Each definition's copy is saved through the current unit of work before the
                    // next definition is checked.
                    await _unitOfWorkManager.Current.SaveChangesAsync();
                }

                // A last save of the context, then Complete commits the unit of work.
                await _dbContext.SaveChangesAsync();
                uow.Complete();
            }
            finally
            {
                uow.Dispose();
            }
        }
    }
}
