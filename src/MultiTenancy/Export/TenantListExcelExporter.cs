/*
 * Builds an Excel workbook listing tenants. It creates one sheet with a header row of localized
 * column titles, then writes one row per tenant. Each column is filled by a selector over the
 * tenant DTO, reaching into its mailing address, three contact groups and country. The base class
 * supplies the package, header and row helpers, and the resulting FileDto is handed back to the
 * caller.
 */
using System.Collections.Generic;
using Abp.Collections.Extensions;
using Peltafen.Compliance.DataExporting.Excel.NPOI;
using Peltafen.Compliance.Dto;
using Peltafen.Compliance.MultiTenancy.Dto;
using Peltafen.Compliance.Storage;
using NPOI.XSSF.UserModel;

namespace Peltafen.Compliance.MultiTenancy.Export
{
    public class TenantListExcelExporter : NpoiExcelExporterBase, ITenantListExcelExporter
    {

        public FileDto ExportToFile(List<TenantListDto> tenantListDto)
        {
            // The workbook file name and sheet title are fixed strings, while the rows come from
            // the tenant list passed in. An empty list yields a sheet with only the header row.
            return CreateExcelPackage(
                "CourseRegistrationsList.xlsx",
                excelPackage =>
                {

                    var sheet = excelPackage.CreateSheet(L("CourseRegistrationsList"));

                    // The 27 titles here pair by position with the 27 selectors in AddObjects.
                    // Adding, removing or reordering a column on one side without the other shifts
                    // every later column under the wrong header.
                    AddHeader(
                        sheet,
                        L("TenantCode"),
                        L("TenancyName"),
                        L("Name"),
                        L("CompanyRegistrationNumber"),
                        L("Headquarter"),
                        L("Industry"),
                        L("Website"),
                        L("MailingAddress_Line1"),
                        L("MailingAddress_Line2"),
                        L("MailingAddress_District"),
                        L("MailingAddress_City"),
                        L("CO1_Name"),
                        L("CO1_Email"),
                        L("CO1_MobilePhone"),
                        L("CO1_LandLine"),
                        L("CO1_Position"),
                        L("RM_Name"),
                        L("RM_Email"),
                        L("RM_MobilePhone"),
                        L("RM_LandLine"),
                        L("RM_Position"),
                        L("WF_Name"),
                        L("WF_Email"),
                        L("WF_MobilePhone"),
                        L("WF_LandLine"),
                        L("WF_Position"),
                        L("WF_Country")
                        );

                    // The second argument is the starting row handed to the base helper, keeping
                    // data below the header. The selectors read MailingAddress, CO1, RM, WF and
                    // CountryWF without null checks, so every DTO must have these populated or the
                    // export throws a NullReferenceException.
                    AddObjects(
                            sheet, 2, tenantListDto,
                            _ => _.TenantCode,
                            _ => _.TenancyName,
                            _ => _.Name,
                            _ => _.CompanyRegistrationNumber,
                            _ => _.Headquarter,
                            _ => _.Industry,
                            _ => _.Website,
                            _ => _.MailingAddress.Line1,
                            _ => _.MailingAddress.Line2,
                            _ => _.MailingAddress.District,
                            _ => _.MailingAddress.City,
                            _ => _.CO1.Name,
                            _ => _.CO1.Email,
                            _ => _.CO1.MobilePhone,
                            _ => _.CO1.LandLine,
                            _ => _.CO1.Position,
                            _ => _.RM.Name,
                            _ => _.RM.Email,
                            _ => _.RM.MobilePhone,
                            _ => _.RM.LandLine,
                            _ => _.RM.Position,
                            _ => _.WF.Name,
                            _ => _.WF.Email,
                            _ => _.WF.MobilePhone,
                            _ => _.WF.LandLine,
                            _ => _.WF.Position,
                            _ => _.CountryWF.CountryName
                        );

                });
        }

    }
}
