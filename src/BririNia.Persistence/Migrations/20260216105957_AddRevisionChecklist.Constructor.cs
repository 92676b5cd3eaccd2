/*
 * Gives the partial migration class an explicit, empty, public parameterless constructor.
 */
using BririNia.Persistence.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace BririNia.Persistence.Migrations
{
	public partial class AddRevisionChecklist : Migration
	{
		/// <summary>
		/// Keep it public and parameterless, because EF Core creates migration instances by
		/// reflection without arguments.
		/// </summary>
		public AddRevisionChecklist()
		{
		}
	}
}
