/*
 * Records due-diligence decisions for suppliers and serves the data needed to show and drive that
 * workflow on the tenant side. A supplier's process row, matched by tenant, Supplier type,
 * supplier id and Started state, owns a growing list of numbered step rows. Forwarding appends a
 * step, repoints the process's current step and returns the tenant's decision-tree JSON and its
 * binary object. The read methods return a process with its steps, or a supplier with its open
 * process and matrix configurations. A final check reports whether an email is still unused for a
 * new external user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Authorization;
using Abp.Authorization.Users;
using Abp.Collections.Extensions;
using Abp.Domain.Repositories;
using Abp.IdentityFramework;
using Abp.Linq;
using Abp.MultiTenancy;
using Abp.Net.Mail;
using Abp.Runtime.Caching;
using Peltafen.Compliance.Timing;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Peltafen.Compliance.Authorization;
using Peltafen.Compliance.Authorization.Users;
using Peltafen.Compliance.Data.DynamicForms;
using Peltafen.Compliance.MultiTenancy;
using Peltafen.Compliance.Notifications;
using Microsoft.EntityFrameworkCore;
using Peltafen.Compliance.People.Structures;
using Peltafen.Compliance.People.Suppliers;
using Peltafen.Compliance.RiskMatrix.Parametrization;
using Peltafen.Compliance.Storage;
using Peltafen.Compliance.MultiTenancy.Dto;
using Microsoft.AspNetCore.Http;
using Abp.UI;
using Peltafen.Compliance.People.DueDilligence;
using Peltafen.Compliance.Url;
using Peltafen.Compliance.Configuration;

namespace Peltafen.Compliance.People
{
    /// <summary>
    /// Restricts the service to the tenant side, so it is meant to run with a tenant in the
    /// session.
    /// </summary>
    [MultiTenancySide(MultiTenancySides.Tenant)]
    public class DueDilligenceApplicationService : ComplianceAppServiceBase, IDueDilligenceApplicaionService
    {
        /// <summary>
        /// Set by property injection rather than through the constructor.
        /// </summary>
        public IAppUrlService AppUrlService { get; set; }

        private readonly IWebHostEnvironment _environment;
        private readonly IAppNotifier _appNotifier;
        private readonly IEmailSender _emailSender;
        private readonly IUserEmailer _userEmailer;
        private readonly IUserPolicy _userPolicy;
        private readonly IPasswordHasher<User> _passwordHasher;
        private readonly ITimeZoneService _timeZoneService;
        private readonly IBinaryObjectManager _binaryObjectManager;
        private readonly DynamicFormHelpers _dynamicFormHelpers;
        private readonly PermissionManager _permissionManager;
        private readonly IRepository<User, long> _userRepository;
        private readonly IRepository<MatrixConfiguration, long> _matrixConfigurationRepository;
        private readonly IRepository<DueDilligenceProcess, long> _ddpRepository;
        private readonly IRepository<DueDilligenceProcessStep, long> _ddpStepReposiory;
        private readonly IRepository<Person, long> _personRepository;
        private readonly IRepository<Domicilio, long> _domicilioRepository;
        private readonly IRepository<CorporateStructure, long> _corporateStructureRepository;
        private readonly IRepository<Supplier, long> _supplierRepository;
        private readonly IRepository<SupplierBankAccount, long> _supplierBankAccountRepository;
        private readonly IRepository<SupplierDocument, long> _supplierDocumentRepository;
        private readonly IRepository<SupplierDueDilligenceProcess, long> _supplierDueDilligenceProcessRepository;

        public DueDilligenceApplicationService(
            IWebHostEnvironment environment,
            IAppNotifier appNotifier,
            IEmailSender emailSender,
            IUserEmailer userEmailer,
            IUserPolicy userPolicy,
            IPasswordHasher<User> passwordHasher,
            ITimeZoneService timeZoneService,
            IBinaryObjectManager binaryObjectManager,
            DynamicFormHelpers dynamicFormHelpers,
            PermissionManager permissionManager,
            IRepository<User, long> userRepository,
            IRepository<MatrixConfiguration, long> matrixConfigurationRepository,
            IRepository<DueDilligenceProcess, long> ddpRepository,
            IRepository<DueDilligenceProcessStep, long> ddpStepReposiory,
            IRepository<Person, long> personRepository,
            IRepository<Domicilio, long> domicilioRepository,
            IRepository<CorporateStructure, long> corporateStructureRepository,
            IRepository<Supplier, long> supplierRepository,
            IRepository<SupplierBankAccount, long> supplierBankAccountRepository,
            IRepository<SupplierDocument, long> supplierDocumentRepository,
            IRepository<SupplierDueDilligenceProcess, long> supplierDueDilligenceProcessRepository
            )
        {
            _dynamicFormHelpers = dynamicFormHelpers;
            _environment = environment;
            _appNotifier = appNotifier;
            _emailSender = emailSender;
            _userEmailer = userEmailer;
            _userPolicy = userPolicy;
            _passwordHasher = passwordHasher;
            _timeZoneService = timeZoneService;
            _binaryObjectManager = binaryObjectManager;
            _permissionManager = permissionManager;
            _userRepository = userRepository;
            _matrixConfigurationRepository = matrixConfigurationRepository;
            _ddpRepository = ddpRepository;
            _ddpStepReposiory = ddpStepReposiory;
            _personRepository = personRepository;
            _domicilioRepository = domicilioRepository;
            _corporateStructureRepository = corporateStructureRepository;
            _supplierRepository = supplierRepository;
            _supplierBankAccountRepository = supplierBankAccountRepository;
            _supplierDocumentRepository = supplierDocumentRepository;
            _supplierDueDilligenceProcessRepository = supplierDueDilligenceProcessRepository;
        }

        /// <summary>
        /// ABP grants access when the caller holds either of the two listed permissions, not both.
        /// </summary>
        [HttpPost]
        [AbpAuthorize("People.Permissions.Suppliers.Edit", "People.Permissions.Suppliers.External")]
        public async Task<DueDilligenceActionResult> ForwardSupplierDueDilligenceProcess(DueDilligenceActionEditInput input)
        {
            // A session without a tenant maps to 0, so every query below then matches only rows
            // stored with TenantId 0.
            var tenantId = AbpSession.TenantId ?? 0;

            var supplier = await _supplierRepository.GetAll().FirstAsync(x => x.Id == input.ProcessId);

            // Only a process still in the Started state counts as open; if several match,
            // whichever the query returns first is used.
            var process = await _ddpRepository.GetAll().FirstOrDefaultAsync(x => x.TenantId == tenantId && x.ProcessType == DueDilligenceProcessType.Supplier && x.ProcessId == input.ProcessId && x.State == DueDilligenceProcessState.Started);

            if (process == null)
            {
                // No open process exists, so one is created on the spot, and the step below is
                // still recorded against it.
                process = new DueDilligenceProcess
                {
                    TenantId = tenantId,
                    ProcessType = DueDilligenceProcessType.Supplier,
                    ProcessId = input.ProcessId,
                    StartTime = DateTimeOffset.Now,
                    State = DueDilligenceProcessState.Started
                };

                // Inserting and reading back the id now is required, because the new step's
                // foreign key and the note below both need the generated id.
                process.Id = await _ddpRepository.InsertAndGetIdAsync(process);

                // Appends a note to the step's observations giving the new process's start time
                // (day/month/year, 24-hour clock) and its id, so the step records that the process
                // was created here.
                input.Observations = $"{input.Observations}\r\nProcesso (falha na busca do processo) criado em \r\n{process.StartTime.ToString("dd/MM/yyyy HH:mm:ss")} de id {process.Id}";

            }

            // A rejection is stored as Waiting, so the step stays open rather than being marked
            // refused.
            var stepState = input.Approved ? DueDilligenceStepState.Approved : DueDilligenceStepState.Waiting;

            // Reads the highest existing Sequence for this process, or 0 when it has no steps, so
            // the new step follows it: with steps 1, 2 and 3 stored, the next gets 4, and a fresh
            // process gets 1.
            var ddStepLastSequence = await _ddpStepReposiory.GetAll().Where(x => x.DueDilligenceProcessId == process.Id).OrderByDescending(x => x.Sequence).Select(x => x.Sequence).FirstOrDefaultAsync();

            var ddStep = new DueDilligenceProcessStep
            {
                TenantId = tenantId,
                DueDilligenceProcessId = process.Id,
                Time = DateTimeOffset.Now,
                State = stepState,
                ApproverUserId = AbpSession.UserId.Value,
                Sequence = ddStepLastSequence + 1,
                Observations = input.Observations
            };

            ddStep.Id = await _ddpStepReposiory.InsertAndGetIdAsync(ddStep);

            // Only an approved step becomes the process's current step; otherwise the pointer is
            // cleared.
            if (input.Approved)
            {
                process.CurrentStepId = ddStep.Id;
            }
            else
            {
                process.CurrentStepId = null;
            }

            // The process remains Started whichever way the decision went; nothing in this method
            // ends it.
            process.State = DueDilligenceProcessState.Started;

            await _ddpRepository.UpdateAsync(process);

            // Include loads the binary object in the same query; FirstAsync throws if the tenant
            // has no configuration with setup JSON, so forwarding fails at this point even though
            // the step is already inserted.
            var mc = await _matrixConfigurationRepository.GetAll().Include(x => x.BinaryObject).FirstAsync(x => x.TenantId == tenantId && x.DueDilligenceSetup.Json != null);

            var result = new DueDilligenceActionResult();
            result.BinaryObject = mc.BinaryObject;
            result.TreeDataJson = mc.DueDilligenceSetup.Json;

            return result;
        }

        [HttpGet]
        [AbpAuthorize("People.Permissions")]
        public async Task<DueDilligenceProcessDto> GetDueDilligenceProcess(long dueDilligenceProcessId)
        {
            var tenantId = AbpSession.TenantId ?? 0;

            // Filtering by tenant as well as id means a process of another tenant behaves like a
            // missing one and yields null.
            var ddp = await _ddpRepository.GetAll().FirstOrDefaultAsync(x => x.TenantId == tenantId && x.Id == dueDilligenceProcessId);

            if (ddp == null)
            {
                return null;
            }

            // No ordering is applied, so steps come back in store order; sort by Sequence where
            // order matters.
            var steps = await _ddpStepReposiory.GetAll().Where(x => x.DueDilligenceProcessId == dueDilligenceProcessId).ToListAsync();

            // The process and its steps are mapped separately, and the step list is then attached
            // to the process DTO.
            var ddpDto = ObjectMapper.Map<DueDilligenceProcessDto>(ddp);

            ddpDto.Steps = ObjectMapper.Map<List<DueDilligenceProcessStepDto>>(steps);

            ddp.Id = dueDilligenceProcessId;
            var result = ddpDto;

            return result;
        }

        [HttpGet]
        [AbpAuthorize("People.Permissions")]
        public async Task<SupplierDueDilligenceFormDto> GetSupplierDueDilligenceFormData(long supplierId)
        {
            var tenantId = AbpSession.TenantId ?? 0;

            // ABP's GetAsync throws when no supplier has this id, rather than returning null.
            var supplier = await _supplierRepository.GetAsync(supplierId);

            // Requires the supplier to have a creator user id; Value throws when it is null.
            var currentUser = await _userRepository.FirstOrDefaultAsync(supplier.CreatorUserId.Value);

            // The same open-process match as in forwarding; the result is null when the supplier
            // has no Started process, and the DTO then carries null.
            var process = await _ddpRepository.GetAll().FirstOrDefaultAsync(x => x.TenantId == tenantId && x.ProcessType == DueDilligenceProcessType.Supplier && x.State == DueDilligenceProcessState.Started && x.ProcessId == supplierId);

            // Every configuration is loaded with its binary object, and the full array is returned
            // alongside the tree JSON.
            var configurations = await _matrixConfigurationRepository.GetAll().Include(x => x.BinaryObject).ToArrayAsync();

            // The tree JSON comes from the first configuration that has setup JSON.
            var config = configurations.FirstOrDefault(x => x.DueDilligenceSetup.Json != null);
            var treeDataJson = config.DueDilligenceSetup.Json;

            SupplierDueDilligenceFormDto supplierDueDilligenceFormDto = new SupplierDueDilligenceFormDto
            {
                Supplier = supplier,
                DueDilligenceProcess = process,
                MatrixConfiguration = configurations,
                TreeDataJson = treeDataJson
            };

            return supplierDueDilligenceFormDto;
        }

        [HttpGet]
        [AbpAuthorize("People.Permissions")]
        public async Task<bool> ValidateEmailForExternalUserCreation(string email)
        {
            // Switches the unit of work to the host side (tenant null) for this lookup; disposing
            // the using block restores the caller's tenant.
            using (CurrentUnitOfWork.SetTenantId(null))
            {
                var user = await _userRepository.GetAll().FirstOrDefaultAsync(x => x.EmailAddress == email);

                // True means no user with exactly this email was found, so the address can be used
                // for a new external user.
                return user == null;
            }
        }
    }
}
