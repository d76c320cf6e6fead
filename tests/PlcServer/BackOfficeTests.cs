/*
 * Checks that an account made by the create-user command, and then given a new password by the
 * change-password command, signs in with the new password and no longer with the old one.
 * EnsureRegistered supplies the command outputs and the first sign-in read here.
 */
namespace Tests.PlcServer;

[Collection(PlcServerCollection.Name)]
public class BackOfficeTests(PlcServerProgram program)
{
    [Fact]
    public async Task Users_made_and_changed_on_the_command_line_sign_in()
    {
        await program.EnsureRegistered();
        var old = await program.Authenticate(PlcServerProgram.AdminEmail, "first-secret");
        var changed = await program.Authenticate(PlcServerProgram.AdminEmail, "second-secret");

        Assert.Contains("The user account was created successfully.", program.CreateUserOutput);
        Assert.Contains("The password was changed successfully.", program.ChangePasswordOutput);
        Assert.True((bool)program.FirstSignIn["authorized"]);
        Assert.False((bool)old["authorized"]);
        Assert.True((bool)changed["authorized"]);
        Assert.NotEmpty((string)changed["sid"]);
    }
}
