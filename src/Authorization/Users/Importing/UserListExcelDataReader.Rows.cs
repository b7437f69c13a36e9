using System.Linq;
using NPOI.SS.UserModel;
using Peltafen.Compliance.Authorization.Users.Importing.Dto;

namespace Peltafen.Compliance.Authorization.Users.Importing
{
    public partial class UserListExcelDataReader
    {
        /// <summary>
        /// Reads a row in the columns of UserListExcelExporter.ExportExample; a row without a user name,
        /// e-mail address or password comes back with its Exception set.
        /// </summary>
        private ImportUserDto ProcessExcelRow(ISheet worksheet, int row)
        {
            var cells = worksheet.GetRow(row);
            string Cell(int column) => cells.GetCell(column)?.ToString()?.Trim();

            var user = new ImportUserDto
            {
                UserName = Cell(0),
                Name = Cell(1),
                Surname = Cell(2),
                EmailAddress = Cell(3),
                PhoneNumber = Cell(4),
                Password = Cell(5),
                AssignedRoleNames = Cell(6)?.Split(',').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray()
            };

            if (string.IsNullOrEmpty(user.UserName) || string.IsNullOrEmpty(user.EmailAddress) || string.IsNullOrEmpty(user.Password))
            {
                user.Exception = "UserName, EmailAddress and Password are required";
            }

            return user;
        }
    }
}
