INSERT INTO Reports (WebflowName, CrName, SectionName, CreationDate, IsChanged, Report) VALUES
('Checkout', 'CR-1001', 'Payment', '2026-11-01T08:00:00', 100, 'image report'),
('Checkout', 'CR-1001', 'Payment', '2026-11-02T08:00:00', 1, 'unknown diff'),
('Checkout', 'CR-1001', 'Payment', '2026-11-03T08:00:00', 13, 'broken page'),
('Checkout', 'CR-1001', 'Payment', '2026-11-04T08:00:00', 37, 'info note'),
('Checkout', 'CR-1001', 'Payment', '2026-11-05T08:00:00', 87, 'content change'),
('Checkout', 'CR-1001', 'Payment', '2026-10-09T08:00:00', 1, 'last month'),
('Login', 'CR-1002', 'Form', '2026-11-01T09:00:00', 107, 'layout shift'),
('Login', 'CR-1002', 'Form', '2026-11-02T09:00:00', 207, 'approved'),
('Login', 'CR-1002', 'Form', '2026-11-03T09:00:00', 0, 'no change'),
('Login', 'CR-1002', 'Form', '2026-11-04T09:00:00', 5, 'other status'),
('Login', 'CR-1002', 'Form', '2026-11-05T09:00:00', -1, 'not run');
