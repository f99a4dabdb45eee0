// A stand-in for the remote lookup service: start it with --urls http://127.0.0.1:5080.
ApiStub.StubServer.Create(args).Run();
