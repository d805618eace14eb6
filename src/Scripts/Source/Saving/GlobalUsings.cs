global using Rebar.Identity;
